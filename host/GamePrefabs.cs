// The game scene's prefabs, made in code from placeholder art (blank sprites, silent clips, plain
// boxes), each taken out of the scene with Player.Prefab, plus the small helpers the scene builder
// shares with them.
using System.Reflection;
using Spriter2UnityDX;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every call makes new GameObjects; the class keeps no state of its own, and each prefab passes
/// through Player.Prefab before it is handed out.
/// </summary>
public static class GamePrefabs
{
    // Layers the scripts and the tap ray use: 0 default (placed tiles), 5 UI (the held block and its
    // holder), 8 the outlines.
    public const int OutlineLayer = 8;
    public const int HeldLayer = 5;

    // Every prefab the game scene refers to; made fresh for each build of the scene.
    public class Set
    {
        /// <summary>
        /// Shared between the world coin and the UI coin that GameScene builds.
        /// </summary>
        public AudioClip[] coinClips;
        public AudioClip specialCoinClip;
        public GameObject coin;
        /// <summary>
        /// Built in the order Rain, Snow, Wind, Frost; GameScene gives them four equal spawn
        /// weights in that same order.
        /// </summary>
        public GameObject[] weatherPickups;
        public GameObject tornado;
        public GameObject butterfly;
        public GameObject outline;
        public GameObject messageFrame;
        /// <summary>
        /// startTiles, tileGroups and obstacleGroups are indexed by the ThemeManager.Themes value.
        /// </summary>
        public GameObject[] startTiles;
        public MultiDimensionalPrefabs[] tileGroups;
        /// <summary>
        /// Each group holds three obstacles (Rock, Boulder, Volcano), matching the three obstacle
        /// spawn weights in GameScene.
        /// </summary>
        public MultiDimensionalPrefabs[] obstacleGroups;
        /// <summary>
        /// Indexed by the Character.EggColour value.
        /// </summary>
        public GameObject[] eggs;
        public GameObject[] characters;
    }

    public static Set Make()
    {
        // Order matters: the clips must exist before Coin reads them from s, and the eggs before
        // CharacterPrefab stores s.eggs.
        Set s = new Set();
        s.coinClips = new AudioClip[] { Silent("coinPickup1"), Silent("coinPickup2") };
        s.specialCoinClip = Silent("coinPickupSpecial");
        s.coin = Coin(s);
        s.weatherPickups = new GameObject[]
        {
            WeatherPickupPrefab(WeatherManager.WeatherConditionsEnum.Rain),
            WeatherPickupPrefab(WeatherManager.WeatherConditionsEnum.Snow),
            WeatherPickupPrefab(WeatherManager.WeatherConditionsEnum.Wind),
            WeatherPickupPrefab(WeatherManager.WeatherConditionsEnum.Frost),
        };
        s.tornado = TornadoPrefab();
        s.butterfly = ButterflyPrefab();
        s.outline = OutlinePrefab();
        s.messageFrame = MessageFramePrefab();

        GameObject[] decorations = { SpritePrefab("Tree"), SpritePrefab("Bush") };
        // A single lava glob prefab is made once and shared by the volcano of every theme.
        GameObject lavaGlob = LavaGlobPrefab();
        int themes = System.Enum.GetValues(typeof(ThemeManager.Themes)).Length;
        s.startTiles = new GameObject[themes];
        s.tileGroups = new MultiDimensionalPrefabs[themes];
        s.obstacleGroups = new MultiDimensionalPrefabs[themes];
        for (int t = 0; t < themes; t++)
        {
            // The theme name goes into every prefab name, so for Themes.Ice the corner tile is
            // named "Corner_Ice".
            string theme = ((ThemeManager.Themes)t).ToString();
            // In the order of PrefabHolder.spawnWeights: corner, T, straight, cross, dead end.
            s.tileGroups[t] = new MultiDimensionalPrefabs
            {
                objArray = new GameObject[]
                {
                    Tile("Corner_" + theme, decorations, true, true, false, false, false, false),
                    Tile("T_" + theme, decorations, true, true, false, true, true, false),
                    Tile("Straight_" + theme, decorations, true, false, true, false, false, false),
                    Tile("Cross_" + theme, decorations, true, true, true, true, true, false),
                    Tile("DeadEnd_" + theme, decorations, true, false, false, false, false, true),
                }
            };
            // The start tile opens north and south, like the straight.
            s.startTiles[t] = Tile("Start_" + theme, decorations, true, false, true, false, false, false);
            s.obstacleGroups[t] = new MultiDimensionalPrefabs
            {
                objArray = new GameObject[]
                {
                    ObstaclePrefab("Rock_" + theme, 1, null),
                    ObstaclePrefab("Boulder_" + theme, 2, null),
                    ObstaclePrefab("Volcano_" + theme, 3, lavaGlob),
                }
            };
        }

        // One egg per EggColour value, named after it, for example "Egg_Blue".
        s.eggs = new GameObject[System.Enum.GetValues(typeof(Character.EggColour)).Length];
        for (int i = 0; i < s.eggs.Length; i++)
        {
            s.eggs[i] = SpritePrefab("Egg_" + (Character.EggColour)i);
        }

        s.characters = new GameObject[]
        {
            CharacterPrefab(s, "Penguin", "Pip", false, ThemeManager.Themes.Ice, Character.EggColour.Blue, "Fish", 1f),
            CharacterPrefab(s, "Fox", "Rusty", false, ThemeManager.Themes.Orange, Character.EggColour.Yellow, "Berries", 0.85f),
            CharacterPrefab(s, "Frog", "Hopper", true, ThemeManager.Themes.Green, Character.EggColour.Green, "Flies", 1.25f),
            CharacterPrefab(s, "Flamingo", "Flo", true, ThemeManager.Themes.Pink, Character.EggColour.Pink, "Shrimps", 1.1f),
        };
        return s;
    }

    // ---- helpers shared with GameScene ----

    public static GameObject Obj(string name, Transform parent, Vector3 localPos)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            // SetParent with false keeps the local values, and the position set next is local to
            // the parent, or in world space when there is no parent.
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = localPos;
        return go;
    }

    public static GameObject Obj(string name, Transform parent)
    {
        return Obj(name, parent, Vector3.zero);
    }

    // A UI object: its transform is a RectTransform.
    public static GameObject UI(string name, Transform parent, Vector3 localPos)
    {
        GameObject go = new GameObject(name);
        // The RectTransform stands in for the plain Transform, which is what lets
        // MessageFramePrefab cast titleFrame.transform to RectTransform.
        go.AddComponent<RectTransform>();
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = localPos;
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component
    {
        return go.AddComponent<T>();
    }

    public static Text Label(string name, Transform parent, Vector3 localPos, string text)
    {
        Text t = Add<Text>(UI(name, parent, localPos));
        t.text = text;
        return t;
    }

    // A button: a GameObject of that name with an Image and a Button, and a Text child when a label
    // is given.
    public static Button Btn(string name, Transform parent, Vector3 localPos, string label = null)
    {
        GameObject go = UI(name, parent, localPos);
        // Each button gets a blank sprite on its Image; its label, when given, is a child named
        // "Label", which GameScene later finds with GetComponentInChildren<Text>.
        Add<Image>(go).sprite = new Sprite();
        Button b = Add<Button>(go);
        if (label != null)
        {
            Label("Label", go.transform, Vector3.zero, label);
        }
        return b;
    }

    public static Canvas MakeCanvas(GameObject go, RenderMode mode)
    {
        Canvas c = Add<Canvas>(go);
        c.renderMode = mode;
        return c;
    }

    public static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
    {
        BoxCollider b = Add<BoxCollider>(go);
        b.center = center;
        b.size = size;
        b.isTrigger = trigger;
        return b;
    }

    public static Rigidbody Body(GameObject go, bool kinematic, bool gravity)
    {
        Rigidbody rb = Add<Rigidbody>(go);
        rb.isKinematic = kinematic;
        rb.useGravity = gravity;
        return rb;
    }

    /// <summary>
    /// timesAndEvents alternates a float time and a string function name; Clip("BlockRumble", 1f,
    /// 0f, "CheckVibration", 1f, "Fall") adds events at 0 s and 1 s.
    /// </summary>
    public static AnimationClip Clip(string name, float length, params object[] timesAndEvents)
    {
        AnimationClip clip = new AnimationClip();
        clip.name = name;
        clip.length = length;
        // The loop stops at the last whole pair, so a trailing odd element is ignored; a time
        // passed as an int such as 1 instead of 1f fails the unboxing cast with
        // InvalidCastException.
        for (int i = 0; i + 1 < timesAndEvents.Length; i += 2)
        {
            clip.AddEvent(new AnimationEvent { time = (float)timesAndEvents[i], functionName = (string)timesAndEvents[i + 1] });
        }
        return clip;
    }

    public static Animator Anim(GameObject go, params AnimationClip[] clips)
    {
        Animator a = Add<Animator>(go);
        // The controller is named after the object plus "Controller" and may hold no clips at all,
        // as the surprise and egg-dummy animators in GameScene do.
        RuntimeAnimatorController controller = new RuntimeAnimatorController();
        controller.name = go.name + "Controller";
        controller.animationClips = clips;
        a.runtimeAnimatorController = controller;
        return a;
    }

    public static AudioClip Silent(string name)
    {
        // One second of mono audio: 44100 samples at 44100 Hz, not streamed.
        return AudioClip.Create(name, 44100, 1, 44100, false);
    }

    public static SpriteRenderer SpriteChild(string name, Transform parent, Vector3 localPos)
    {
        SpriteRenderer sr = Add<SpriteRenderer>(Obj(name, parent, localPos));
        sr.sprite = new Sprite();
        return sr;
    }

    // For inspector fields the scripts keep private ([SerializeField]).
    public static void SetField(object target, string field, object value)
    {
        // Public and non-public instance fields are both searched; a misspelled name leaves f
        // null, and SetValue then throws NullReferenceException.
        FieldInfo f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        f.SetValue(target, value);
    }

    public static void Tag(GameObject go, string tag)
    {
        go.tag = tag;
    }

    // The clip a tile's and an obstacle's Animator plays before it falls.
    public static AnimationClip BlockRumble()
    {
        // A new clip on each call, so no two animators share a clip object.
        return Clip("BlockRumble", 1f, 0f, "CheckVibration", 1f, "Fall");
    }

    // ---- the prefabs ----

    static GameObject SpritePrefab(string name)
    {
        GameObject go = Obj(name, null);
        Add<SpriteRenderer>(go).sprite = new Sprite();
        return Player.Prefab(go);
    }

    // A 1x1 tile at its cell, top face at y = 0.5; open sides are the local ones before any turn.
    static GameObject Tile(string name, GameObject[] decorations, bool n, bool e, bool s, bool w, bool allowDeadEnds, bool deadEnd)
    {
        GameObject go = Obj(name, null);
        Tag(go, "Block");
        // A solid unit box centred on the root, whose top face is at y = 0.5; the kinematic body
        // with no gravity stays put until a script moves it.
        Box(go, Vector3.zero, Vector3.one, false);
        Body(go, true, false);
        Anim(go, BlockRumble());
        RotateBlock rb = Add<RotateBlock>(go);
        // The opening fields are private, so they are set through reflection by name; the names
        // must match the RotateBlock fields exactly.
        SetField(rb, "openLocalNorth", n);
        SetField(rb, "openLocalEast", e);
        SetField(rb, "openLocalSouth", s);
        SetField(rb, "openLocalWest", w);
        rb.allowDeadEnds = allowDeadEnds;
        rb.deadEnd = deadEnd;
        // A 0.1 chance of a special coin and a 0.2 coin spawn rate on every tile.
        rb.specialCurrencyChance = 0.1f;
        rb.currencySpawnRate = 0.2f;
        rb.canRotate = true;

        // The part that turns (RotateBlock finds it as the first MeshRenderer).
        GameObject mesh = Obj("Mesh", go.transform);
        // The mesh child is pitched -90 degrees about x; the root itself stays unrotated.
        mesh.transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
        Add<MeshRenderer>(mesh);

        // Decorations sit at local (0.3, 0.5, 0.3), on the top face and off the centre; Tree and
        // Bush get weights 0.6 and 0.4, under an overall chance of 0.25.
        SpawnEnvironment env = Add<SpawnEnvironment>(Obj("Environment", go.transform, new Vector3(0.3f, 0.5f, 0.3f)));
        env.prefabs = decorations;
        env.spawnWeights = new float[] { 0.6f, 0.4f };
        env.masterSpawnProbability = 0.25f;

        BlockLavaChild(go.transform);
        return Player.Prefab(go);
    }

    static void BlockLavaChild(Transform tile)
    {
        GameObject lavaRoot = Obj("Lava", tile);
        BlockLava bl = Add<BlockLava>(lavaRoot);
        // The patch sits at 0.52, just above the top face at 0.5, with a thin trigger box 0.9
        // wide.
        GameObject lava = Obj("LavaPatch", lavaRoot.transform, new Vector3(0f, 0.52f, 0f));
        Tag(lava, "Lava");
        Box(lava, Vector3.zero, new Vector3(0.9f, 0.1f, 0.9f), true);
        Add<SpriteRenderer>(lava).sprite = new Sprite();
        // The patch starts inactive, so Commands.Map shows no '~' until BlockLava turns it on.
        lava.SetActive(false);
        bl.lava = lava;
    }

    // A tile that never opens or turns, covering size x size cells.
    static GameObject ObstaclePrefab(string name, int size, GameObject lavaGlob)
    {
        GameObject go = Obj(name, null);
        Tag(go, "Block");
        // The box covers size x size cells at a height of 1, so a boulder fills 2 x 2 cells and a
        // volcano 3 x 3.
        Box(go, Vector3.zero, new Vector3(size, 1f, size), false);
        Body(go, true, false);
        if (lavaGlob != null)
        {
            // Volcanoes get a second clip whose event calls Spit halfway through its one second.
            Anim(go, BlockRumble(), Clip("spit", 1f, 0.5f, "Spit"));
        }
        else
        {
            Anim(go, BlockRumble());
        }
        Obstacle ob = Add<Obstacle>(go);
        ob.width = size;
        ob.depth = size;
        // The RotateBlock is kept but cannot turn and spawns no coins; none of its opening fields
        // is set.
        RotateBlock rb = Add<RotateBlock>(go);
        rb.canRotate = false;
        rb.currencySpawnRate = 0f;
        GameObject mesh = Obj("Mesh", go.transform);
        mesh.transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
        Add<MeshRenderer>(mesh);
        if (lavaGlob != null)
        {
            Add<Volcano>(go).lavaGlobPrefab = lavaGlob;
        }
        return Player.Prefab(go);
    }

    static GameObject LavaGlobPrefab()
    {
        GameObject go = Obj("LavaGlob", null);
        Add<SpriteRenderer>(go).sprite = new Sprite();
        Add<LavaGlob>(go);
        return Player.Prefab(go);
    }

    static GameObject OutlinePrefab()
    {
        GameObject go = Obj("Outline", null);
        Tag(go, "Outline");
        go.layer = OutlineLayer;
        // A thin trigger slab 0.1 high centred at y = 0.45, on layer 8 so the tap ray in GameScene
        // can hit it.
        Box(go, new Vector3(0f, 0.45f, 0f), new Vector3(1f, 0.1f, 1f), true);
        Add<SpriteRenderer>(go).sprite = new Sprite();
        return Player.Prefab(go);
    }

    // The coin: a root (scaled to 0.1 by its spawners) and a child with CurrencySpawn, Animation and
    // a trigger box 0.4 wide in the world.
    static GameObject Coin(Set s)
    {
        GameObject go = Obj("Coin", null);
        GameObject body = Obj("CoinBody", go.transform);
        CurrencySpawn cs = Add<CurrencySpawn>(body);
        cs.isUI = false;
        cs.pickedUpAudioClips = s.coinClips;
        cs.specialPickedUpAudioClip = s.specialCoinClip;
        Add<Animation>(body);
        // The box is 4 units on an unscaled child; the root's scale of 0.1 shrinks it to 0.4 in
        // the world.
        Box(body, Vector3.zero, new Vector3(4f, 4f, 4f), true);
        return Player.Prefab(go);
    }

    static GameObject WeatherPickupPrefab(WeatherManager.WeatherConditionsEnum weather)
    {
        // The name joins the enum name, for example "RainPickup".
        GameObject go = Obj(weather + "Pickup", null);
        Add<WeatherPickup>(go).weatherCondition = weather;
        Box(go, Vector3.zero, new Vector3(4f, 4f, 4f), true);
        Add<SpriteRenderer>(go).sprite = new Sprite();
        return Player.Prefab(go);
    }

    static GameObject TornadoPrefab()
    {
        GameObject go = Obj("Tornado", null);
        Add<Tornado>(go);
        // A tall trigger box, 0.6 wide and 1.6 high, on a kinematic body that gravity does not
        // pull.
        Box(go, Vector3.zero, new Vector3(0.6f, 1.6f, 0.6f), true);
        Body(go, true, false);
        SpriteChild("Funnel", go.transform, Vector3.zero);
        return Player.Prefab(go);
    }

    static GameObject ButterflyPrefab()
    {
        GameObject go = Obj("Butterfly", null);
        Add<Butterfly>(go);
        SpriteChild("Wings", go.transform, Vector3.zero);
        return Player.Prefab(go);
    }

    // The message frame: title, body, spinner and the single, double and triple button sets.
    static GameObject MessageFramePrefab()
    {
        GameObject go = UI("MessageFrame", null, Vector3.zero);
        MakeCanvas(go, RenderMode.ScreenSpaceOverlay);
        // The Disappear clip lasts 0.3 s and calls Destroy at its end.
        Anim(go, Clip("Disappear", 0.3f, 0.3f, "Destroy"));
        MessageFrame mf = Add<MessageFrame>(go);

        GameObject titleFrame = UI("TitleFrame", go.transform, new Vector3(0f, 150f, 0f));
        Add<Image>(titleFrame).sprite = new Sprite();
        mf.titleFrame = (RectTransform)titleFrame.transform;
        mf.title = Label("Title", titleFrame.transform, Vector3.zero, "");
        mf.body = Label("Body", go.transform, Vector3.zero, "");

        GameObject spinner = UI("Spinner", go.transform, new Vector3(0f, -40f, 0f));
        Add<Image>(spinner).sprite = new Sprite();
        Add<ConstantlyRotating>(spinner).speed = -180f;
        // The spinner starts hidden; only the single button set starts active.
        spinner.SetActive(false);
        mf.spinner = spinner;

        GameObject single = UI("Single", go.transform, new Vector3(0f, -120f, 0f));
        Btn("OK", single.transform, Vector3.zero, "OK").onClick.AddCall(mf, "Close");
        mf.singleButton = single;

        GameObject dbl = UI("Double", go.transform, new Vector3(0f, -120f, 0f));
        Btn("Cancel", dbl.transform, new Vector3(-80f, 0f, 0f), "Cancel").onClick.AddCall(mf, "Close");
        Button confirm2 = Btn("Confirm", dbl.transform, new Vector3(80f, 0f, 0f), "Confirm");
        confirm2.onClick.AddCall(mf, "AcceptButtonClick");
        // The double and triple sets start inactive, which is why the Text lookups further down
        // pass true to include inactive children.
        dbl.SetActive(false);
        mf.doubleButton = dbl;

        GameObject triple = UI("Triple", go.transform, new Vector3(0f, -120f, 0f));
        Button confirm3 = Btn("Confirm", triple.transform, new Vector3(-100f, 0f, 0f), "Confirm");
        confirm3.onClick.AddCall(mf, "AcceptButtonClick");
        Button second = Btn("Second", triple.transform, new Vector3(100f, 0f, 0f), "Second");
        second.onClick.AddCall(mf, "SecondAcceptButtonClick");
        Btn("Cancel", triple.transform, new Vector3(0f, -80f, 0f), "Cancel").onClick.AddCall(mf, "Close");
        triple.SetActive(false);
        mf.tripleButton = triple;

        // The confirm texts are listed double first and triple second.
        mf.confirmTexts = new Text[] { confirm2.GetComponentInChildren<Text>(true), confirm3.GetComponentInChildren<Text>(true) };
        mf.secondConfirmText = second.GetComponentInChildren<Text>(true);
        return Player.Prefab(go);
    }

    // A character: tag Player, Character, PathfinderAI, box, falling body, the animated sprite with
    // its EntityRenderer, and the carousel button (named after the internal name) with its name and
    // currency texts. Its root stands 0.5 above the tile top (the box reaches 0.5 below it at the
    // game scale of 0.075).
    static GameObject CharacterPrefab(Set s, string internalName, string displayName, bool locked,
        ThemeManager.Themes theme, Character.EggColour egg, string currencyName, float pitch)
    {
        GameObject go = Obj(displayName, null);
        Tag(go, "Player");
        Character c = Add<Character>(go);
        Add<PathfinderAI>(go);
        // At the character scale of 0.075 the box is 0.5 wide and 0.8 high, centred 0.1 below the
        // root, so it runs from 0.5 below the root to 0.3 above.
        Box(go, new Vector3(0f, -1.3333f, 0f), new Vector3(6.6667f, 10.6667f, 6.6667f), false);
        // A non-kinematic body with gravity, so the character falls onto the tiles.
        Body(go, false, true);
        Add<DebugPenguinMovement>(go);

        GameObject sprite = Obj("Sprite", go.transform);
        // Eight clips: four walking directions and the same four for idling.
        Anim(sprite,
            Clip("frontright", 1f), Clip("frontleft", 1f), Clip("backright", 1f), Clip("backleft", 1f),
            Clip("idlefrontright", 1f), Clip("idlefrontleft", 1f), Clip("idlebackright", 1f), Clip("idlebackleft", 1f));
        Add<EntityRenderer>(sprite);
        SpriteChild("Body", sprite.transform, Vector3.zero);
        SpriteChild("Head", sprite.transform, new Vector3(0f, 3f, 0f));

        // The button is laid out in UI units: at the carousel's scale one unit is 0.01 in the world.
        Button button = Btn(internalName, go.transform, new Vector3(0f, -5f, 0f));
        // At a scale of 0.05 the button's UI units shrink with it; it hangs 5 units below the
        // root.
        button.transform.localScale = Vector3.one * 0.05f;
        Add<CharacterButton>(button.gameObject);
        button.onClick.AddCall(button.GetComponent<CharacterButton>(), "ButtonPress");
        Label("Name", button.transform, new Vector3(0f, -40f, 0f), displayName);
        Label("Currency", button.transform, new Vector3(0f, -45f, 0f), "0");

        // The currency prefab is a separate root named after the currency, with a Sparkle particle
        // system child.
        GameObject currency = Obj(currencyName, null);
        Add<SpriteRenderer>(currency).sprite = new Sprite();
        Add<ParticleSystem>(Obj("Sparkle", currency.transform));
        Player.Prefab(currency);

        c.displayName = displayName;
        c.internalName = internalName;
        c.locked = locked;
        c.theme = theme;
        c.eggIndex = egg;
        c.eggPrefabs = s.eggs;
        // Locked characters cost Charousel.BASE_NEW_CHARACTER_COST, and unlocked ones are free.
        c.cost = locked ? Charousel.BASE_NEW_CHARACTER_COST : 0;
        c.voicePitch = pitch;
        c.currencyPrefab = currency;
        c.currencyNamePlural = currencyName;
        c.currencySpecialColor = new Color(1f, 0.85f, 0.2f, 1f);
        c.shareFace = new Sprite();
        return Player.Prefab(go);
    }
}
