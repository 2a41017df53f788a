// Scene 2, the game: builds in code the objects the scripts expect, with every inspector field they
// read, in the order their Awake and Start need.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using static GamePrefabs;

public static class GameScene
{
    // The main camera looks down at 45 degrees from (-x, +y, -z) at this point, 20 units away; the
    // rig sits over the start tile at the origin and follows the character.
    const float CameraDistance = 20f;
    const float LookHeight = 1f;

    public static void Build()
    {
        // All prefabs are made first, since many of the objects below take them.
        GamePrefabs.Set p = GamePrefabs.Make();
        int themes = System.Enum.GetValues(typeof(ThemeManager.Themes)).Length;

        // ---- SoundSystem first: a silent clip in every clip field; the listener on its own object.
        SoundSystem sound = Add<SoundSystem>(Obj("SoundSystem", null));
        // Only public instance fields of type AudioClip are filled, each with a silent clip named
        // after its field; array fields such as gameMusicClips are not AudioClip and are set on
        // the next line.
        foreach (FieldInfo f in typeof(SoundSystem).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.FieldType == typeof(AudioClip))
            {
                f.SetValue(sound, Silent(f.Name));
            }
        }
        sound.gameMusicClips = new AudioClip[] { Silent("gameMusic0"), Silent("gameMusic1"), Silent("gameMusic2"), Silent("gameMusic3") };
        GameObject listener = Obj("AudioListener", null);
        // The listener and all five filters share one object, so the filters act on everything the
        // listener hears.
        sound.audioListener = Add<AudioListener>(listener);
        sound.audioChorusFilter = Add<AudioChorusFilter>(listener);
        sound.audioDistortionFilter = Add<AudioDistortionFilter>(listener);
        sound.audioEchoFilter = Add<AudioEchoFilter>(listener);
        sound.audioHighPassFilter = Add<AudioHighPassFilter>(listener);
        sound.audioLowPassFilter = Add<AudioLowPassFilter>(listener);

        // ---- MenuControl on the menu's world-space canvas over the start tile.
        GameObject menuGo = UI("Menu", null, new Vector3(0f, LookHeight, 0f));
        FaceCamera(menuGo);
        Canvas menuCanvas = MakeCanvas(menuGo, RenderMode.WorldSpace);
        MenuControl menu = Add<MenuControl>(menuGo);
        GameObject fade = UI("FadingOverlay", menuGo.transform, Vector3.zero);
        Image fadeImage = Add<Image>(fade);
        // The fading overlay starts as opaque black.
        fadeImage.color = new Color(0f, 0f, 0f, 1f);
        Add<OverlayInitializer>(fade);
        Text tapText = Label("TapToPlayText", menuGo.transform, new Vector3(0f, -150f, 0f), "Tap to play");
        Button tapToPlay = Btn("TapToPlay", menuGo.transform, Vector3.zero);
        // Listeners run in the order added, so the start noise plays before StartGame.
        tapToPlay.onClick.AddCall(menu, "PlayGameStartNoise");
        tapToPlay.onClick.AddCall(menu, "StartGame");
        Button characters = Btn("Characters", menuGo.transform, new Vector3(-200f, -300f, 0f));
        characters.onClick.AddCall(menu, "MenuButtonClick");
        characters.onClick.AddCall(menu, "ShowCharousel");
        Btn("Options", menuGo.transform, new Vector3(-100f, -300f, 0f)).onClick.AddCall(menu, "ShowOptions");
        Btn("Leaderboard", menuGo.transform, new Vector3(0f, -300f, 0f)).onClick.AddCall(menu, "ShowLeaderboard");
        // The extra argument is passed to Share on click; the death screen's share button passes
        // false.
        Btn("Share", menuGo.transform, new Vector3(100f, -300f, 0f)).onClick.AddCall(menu, "Share", true);
        Btn("MoreGames", menuGo.transform, new Vector3(200f, -300f, 0f)).onClick.AddCall(menu, "OpenAppStore");
        // No listener yet: it is wired to the purchaser further down, once that exists.
        Button buyButton = Btn("BuyCurrency", menuGo.transform, new Vector3(-50f, -380f, 0f));
        Btn("RestorePurchases", menuGo.transform, new Vector3(50f, -380f, 0f)).onClick.AddCall(menu, "RestorePurchases");

        // ---- The object tagged GameController holds GameControl.
        GameObject gcGo = Obj("GameController", null);
        Tag(gcGo, "GameController");
        GameControl gc = Add<GameControl>(gcGo);

        // ---- The game UI canvas (screen space camera while playing): score, pause, currency.
        GameObject gameUI = UI("GameUI", null, new Vector3(0f, LookHeight, 0f));
        FaceCamera(gameUI);
        Canvas gameCanvas = MakeCanvas(gameUI, RenderMode.ScreenSpaceCamera);
        GameObject movableUI = UI("MovableGameUI", gameUI.transform, Vector3.zero);
        Text scoreText = Label("Score", movableUI.transform, new Vector3(0f, 500f, 0f), "0m");
        Btn("Pause", movableUI.transform, new Vector3(280f, 580f, 0f)).onClick.AddCall(menu, "PauseGame");
        GameObject currencyBox = UI("CurrencyContainer", movableUI.transform, new Vector3(-220f, 580f, 0f));
        Text currencyText = Label("CurrencyText", currencyBox.transform, new Vector3(40f, 0f, 0f), "0");
        GameObject surprise = UI("Surprise", movableUI.transform, new Vector3(0f, 300f, 0f));
        Animator surpriseAnim = Anim(surprise);
        // One overlay per weather, each white at 0.6 alpha, on the movable game UI.
        RawImage[] snowOverlays = { Overlay("SnowOverlay", movableUI.transform) };
        RawImage[] frostOverlays = { Overlay("FrostOverlay", movableUI.transform) };
        RawImage[] rainOverlays = { Overlay("RainOverlay", movableUI.transform) };
        RawImage[] windOverlays = { Overlay("WindOverlay", movableUI.transform) };
        gc.scoreText = scoreText;
        gc.surpriseAnim = surpriseAnim;

        // ---- Options page (Settings on it; the page's animator on its parent).
        GameObject optionsRoot = UI("Options", null, Vector3.zero);
        MakeCanvas(optionsRoot, RenderMode.ScreenSpaceOverlay);
        // OptionsDisappear calls Deactivate at its end, 0.3 s in.
        Anim(optionsRoot, Clip("Appear", 0.3f), Clip("OptionsDisappear", 0.3f, 0.3f, "Deactivate"));
        ControlOptionsPage optionsControl = Add<ControlOptionsPage>(optionsRoot);
        GameObject page = UI("OptionsPage", optionsRoot.transform, Vector3.zero);
        Settings settings = Add<Settings>(page);
        Label("OptionsTitle", page.transform, new Vector3(0f, 350f, 0f), "Options");
        Button soundButton = Btn("Sound", page.transform, new Vector3(0f, 250f, 0f), "Sound On");
        soundButton.onClick.AddCall(settings, "ToggleSoundOn");
        Button batteryButton = Btn("BatterySaver", page.transform, new Vector3(0f, 170f, 0f), "Saver Off");
        // SetSaveBattery is called with 2 on every click.
        batteryButton.onClick.AddCall(settings, "SetSaveBattery", 2);
        Button rateButton = Btn("Rate", page.transform, new Vector3(0f, 90f, 0f));
        Button likeButton = Btn("Like", page.transform, new Vector3(0f, 10f, 0f));
        Btn("DeleteData", page.transform, new Vector3(0f, -230f, 0f)).onClick.AddCall(settings, "DeletePlayerPrefs");
        Btn("CloseOptions", page.transform, new Vector3(250f, 350f, 0f)).onClick.AddCall(menu, "HideOptions");
        settings.clickedColor = new Color(0.6f, 0.6f, 0.6f, 1f);
        settings.normalColor = Color.white;
        // The Text found on each button is the "Label" child that Btn made.
        settings.batteryButtons = new Image[] { batteryButton.GetComponent<Image>() };
        settings.batteryTexts = new Text[] { batteryButton.GetComponentInChildren<Text>() };
        settings.soundButtons = new Image[] { soundButton.GetComponent<Image>() };
        settings.soundTexts = new Text[] { soundButton.GetComponentInChildren<Text>() };
        optionsControl.optionsPage = page;

        // ---- Services and the rest of the menu's helpers.
        ControlRating rating = Add<ControlRating>(Obj("ControlRating", null));
        TipGiver tips = Add<TipGiver>(Obj("TipGiver", null));
        tips.tips = new string[]
        {
            "Tap a tile to turn it.\nYour survivor follows the longest open path.",
            "Drag the held tile onto an outline, or just tap the outline.",
            "Tiles fall a while after they are stepped on. Keep building!",
            "Weather pickups change the world for ten seconds.",
        };
        tips.tipChance = 5f;
        tips.tipDelay = 2f;
        ConstantlyActive constantlyActive = Add<ConstantlyActive>(Obj("ConstantlyActive", null));
        Add<SocialSetup>(Obj("SocialSetup", null));
        Purchaser purchaser = Add<Purchaser>(Obj("Purchaser", null));
        // The ads control is created in dummy mode and handed to the purchaser.
        AdMobAdControl adMob = Add<AdMobAdControl>(Obj("AdMobAdControl", null));
        adMob.dummyAds = true;
        purchaser.adMobControl = adMob;
        Add<FPSDisplay>(Obj("FPSDisplay", null)).textColor = Color.white;
        Add<MessageSystem>(Obj("MessageSystem", null)).messageObject = p.messageFrame;
        // The rate, like and buy buttons made earlier are wired here, now that their targets
        // exist.
        rateButton.onClick.AddCall(rating, "RatePopup", true);
        likeButton.onClick.AddCall(constantlyActive, "OpenFacebook");
        buyButton.onClick.AddCall(purchaser, "BuySmallCurrency");

        // ---- Themes: one entry per ThemeManager.Themes value in every array.
        GameObject themeGo = Obj("ThemeManager", null);
        ThemeManager theme = Add<ThemeManager>(themeGo);
        theme.light1 = Add<Light>(Obj("Light1", themeGo.transform));
        theme.light2 = Add<Light>(Obj("Light2", themeGo.transform));
        theme.light3 = Add<Light>(Obj("Light3", themeGo.transform));
        // Every per-theme array gets exactly one entry for each theme, indexed by the enum value.
        theme.light1Intensities = new float[themes];
        theme.light2Intensities = new float[themes];
        theme.light3Intensities = new float[themes];
        theme.cloudColours = new Color[themes];
        theme.skyColours = new Color[themes];
        theme.butterflyColours = new Color[themes];
        Color[] themeColours =
        {
            new Color(0.2f, 0.2f, 0.25f, 1f), new Color(0.4f, 0.6f, 1f, 1f), new Color(0.5f, 0.85f, 0.45f, 1f),
            new Color(0.8f, 0.95f, 1f, 1f), new Color(1f, 0.7f, 0.35f, 1f), new Color(1f, 0.7f, 0.85f, 1f),
            new Color(0.95f, 0.4f, 0.35f, 1f), new Color(1f, 0.92f, 0.45f, 1f),
        };
        // There are eight colours; for more themes the index wraps by modulo. light2 rises 0.05
        // per theme (theme 3 gets 0.65), and the butterfly colour runs three ahead of the sky
        // colour: theme 6 takes colour (6 + 3) % 8 = 1.
        for (int t = 0; t < themes; t++)
        {
            theme.light1Intensities[t] = 1f;
            theme.light2Intensities[t] = 0.5f + 0.05f * t;
            theme.light3Intensities[t] = 0.3f;
            theme.skyColours[t] = themeColours[t % themeColours.Length];
            theme.cloudColours[t] = Color.white;
            theme.butterflyColours[t] = themeColours[(t + 3) % themeColours.Length];
        }
        theme.startBlockPrefabs = p.startTiles;
        theme.blockGroups = p.tileGroups;
        theme.obstaclesGroups = p.obstacleGroups;

        // ---- The ring of scenery about the start tile, and its butterflies.
        SpawnStartWorld startWorld = Add<SpawnStartWorld>(Obj("SpawnStartWorld", null));
        startWorld.butterflyPrefab = p.butterfly;
        startWorld.butterflyCount = 3;
        startWorld.setups = StartWorldSetups();

        // ---- Weather: three curves per weather, keyed like the camera's colour curves.
        WeatherManager weather = Add<WeatherManager>(Obj("WeatherManager", null));
        // The three curves in each array are the red, green and blue channels, in that order.
        weather.snowRGB = new AnimationCurve[] { Curve(0.05f, 0.95f), Curve(0.05f, 0.95f), Curve(0.15f, 1f) };
        weather.frostRGB = new AnimationCurve[] { Curve(0f, 0.85f), Curve(0.05f, 0.95f), Curve(0.2f, 1f) };
        weather.rainRGB = new AnimationCurve[] { Curve(0f, 0.8f), Curve(0f, 0.85f), Curve(0.05f, 0.95f) };
        weather.windRGB = new AnimationCurve[] { Curve(0.05f, 1f), Curve(0.05f, 0.95f), Curve(0f, 0.9f) };
        weather.snowColorSaturation = 0.6f;
        weather.frostColorSaturation = 0.8f;
        weather.rainColorSaturation = 0.7f;
        weather.windColorSaturation = 0.9f;
        weather.vignetteFadeSpeed = 1f;
        weather.overlayFadeSpeed = 1f;
        weather.snowOverlays = snowOverlays;
        weather.frostOverlays = frostOverlays;
        weather.rainOverlays = rainOverlays;
        weather.windOverlays = windOverlays;

        Earthquake quake = Add<Earthquake>(Obj("Earthquake", null));
        // Frequency 0.3, recheck every 5 s, time out after 20 s.
        quake.quakeFrequency = 0.3f;
        quake.recheckTime = 5f;
        quake.timeOut = 20f;

        // ---- Tutorial tips: each an Animator with a DismissTutorial on the same object.
        TutorialManager tutorial = Add<TutorialManager>(Obj("TutorialManager", null));
        // Tip returns only the Animator; the tip objects start inactive.
        tutorial.placementTip = Tip("PlacementTip", "Placement", "Tap an outline to place your tile", Clip("PlacementTip", 1f));
        // The rotation tip's clip calls SpinComplete at its end, one second in.
        tutorial.rotationTip = Tip("RotationTip", "Rotation", "Tap a tile to turn it", Clip("RotationTip", 1f, 1f, "SpinComplete"));

        // ---- The death screen, a world-space canvas that CameraFollow brings into view.
        GameObject deathGo = UI("DeathScreen", null, new Vector3(0f, LookHeight, 0f));
        FaceCamera(deathGo);
        MakeCanvas(deathGo, RenderMode.WorldSpace);
        DeathScreen death = Add<DeathScreen>(deathGo);
        Transform dt = deathGo.transform;
        death.scoreText = Label("Score", dt, new Vector3(0f, 250f, 0f), "Score: 0m");
        death.highScoreText = Label("HighScore", dt, new Vector3(0f, 170f, 0f), "High Score\n0m");
        // Play Again resets the game through GameControl.
        Btn("PlayAgain", dt, new Vector3(0f, -250f, 0f), "Play Again").onClick.AddCall(gc, "Reset");
        Button b;
        // The same variable b is reused for every panel, so each panel's listeners are added right
        // after its Panel call, before b is overwritten.
        death.sharePanel = Panel("SharePanel", dt, "New high score!", "ShareScore", "Share", out b);
        b.onClick.AddCall(menu, "Share", false);
        death.newCharPanel = Panel("NewCharPanel", dt, "A new survivor awaits!", "HatchNew", "Hatch", out b);
        // SetStraightToCharousel runs before Reset, the order in which they were added.
        b.onClick.AddCall(menu, "SetStraightToCharousel");
        b.onClick.AddCall(gc, "Reset");
        death.newCharacterButtonAnimator = Add<Animation>(b.gameObject);
        death.newCharacterButtonParticles = Obj("Particles", b.transform);
        Add<ParticleSystem>(death.newCharacterButtonParticles);
        death.rewardedVideoPanel = Panel("RewardedVideoPanel", dt, "Free!", "FreeCurrency", "Watch a video", out b);
        b.onClick.AddCall(gc, "PlayVideo");
        death.likeUsPanel = Panel("LikeUsPanel", dt, "Like us!", "LikeUs", "Like", out b);
        b.onClick.AddCall(constantlyActive, "OpenFacebook");
        death.rateUsPanel = Panel("RateUsPanel", dt, "Enjoying the game?", "RateUs", "Rate us", out b);
        b.onClick.AddCall(rating, "RatePopup", true);
        death.buyMorePanel = Panel("BuyMorePanel", dt, "Buy more", "BuyMore", "Buy", out b);
        b.onClick.AddCall(death, "PromptPurchase");
        Transform anchorLeft = UI("AnchorLeft", dt, new Vector3(-200f, 450f, 0f)).transform;
        Transform anchorRight = UI("AnchorRight", dt, new Vector3(200f, 450f, 0f)).transform;
        // Each sign is a kinematic body hung 370 units below its anchor; the ropes below join
        // anchor to sign, and resettableObjects lists both signs.
        Rigidbody signLeft = Body(UI("SignLeft", dt, new Vector3(-200f, 80f, 0f)), true, false);
        Rigidbody signRight = Body(UI("SignRight", dt, new Vector3(200f, 80f, 0f)), true, false);
        death.resettableObjects = new Rigidbody[] { signLeft, signRight };
        death.ropes = new RopeRenderer[] { Rope("RopeLeft", dt, anchorLeft, signLeft.transform), Rope("RopeRight", dt, anchorRight, signRight.transform) };

        // ---- The share camera with its canvases, far from the game.
        GameObject shareGo = Obj("ShareCamera", null, new Vector3(1000f, 0f, 0f));
        Camera shareCam = Add<Camera>(shareGo);
        shareCam.orthographic = true;
        shareCam.enabled = false;
        HighScoreShare share = Add<HighScoreShare>(shareGo);
        // The shared canvas is 5 units along the share camera's local z; both of its child
        // canvases start inactive.
        GameObject shared = UI("SharedCanvas", shareGo.transform, new Vector3(0f, 0f, 5f));
        MakeCanvas(shared, RenderMode.WorldSpace);
        GameObject bestShare = UI("BestShareCanvas", shared.transform, Vector3.zero);
        share.bestCanvasBestText = Label("BestText", bestShare.transform, Vector3.zero, "0");
        bestShare.SetActive(false);
        GameObject newShare = UI("NewShareCanvas", shared.transform, Vector3.zero);
        share.newCanvasNewText = Label("NewText", newShare.transform, new Vector3(0f, 50f, 0f), "0");
        share.newCanvasBestText = Label("BestText", newShare.transform, Vector3.zero, "0");
        share.survivorFace = Add<Image>(UI("SurvivorFace", newShare.transform, new Vector3(0f, -80f, 0f)));
        newShare.SetActive(false);
        share.sharedCanvas = shared;
        share.bestShareCanvas = bestShare;
        share.newShareCanvas = newShare;
        theme.shareCam = shareCam;

        // ---- The carousel, before every script whose Start reads PathfinderAI.instance. It hangs in
        // the sky over the start tile, so its centred character drops onto the start tile.
        const float skyHeight = 1200f;
        // The rig height is 1 + 1200 / 100 + 1 = 14 world units, above the start tile at the
        // origin; its 45 degree yaw matches the camera rig.
        GameObject carouselRig = UI("CharouselRig", null, new Vector3(0f, LookHeight + skyHeight / 100f + 1f, 0f));
        carouselRig.transform.localEulerAngles = new Vector3(0f, 45f, 0f);
        // UI units of 0.01, but shallow in depth, so the currency counter the carousel takes in
        // (at a depth of 680) stays in view.
        carouselRig.transform.localScale = new Vector3(0.01f, 0.01f, 0.001f);
        MakeCanvas(carouselRig, RenderMode.WorldSpace);
        GameObject carouselGo = UI("Charousel", carouselRig.transform, Vector3.zero);
        Charousel carousel = Add<Charousel>(carouselGo);
        GameObject movableCarousel = UI("MovableCharousel", carouselGo.transform, Vector3.zero);
        GameObject container = UI("CharacterContainer", movableCarousel.transform, Vector3.zero);
        Btn("Back", movableCarousel.transform, new Vector3(-150f, 250f, 0f), "Back").onClick.AddCall(carousel, "BackPressed");
        Button newSurvivor = Btn("NewSurvivor", movableCarousel.transform, new Vector3(150f, 250f, 0f), "New Survivor");
        newSurvivor.onClick.AddCall(carousel, "UnlockRandomCharacter");
        carousel.newCharacterButtonAnimator = Add<Animation>(newSurvivor.gameObject);
        carousel.newCharacterButtonParticles = Obj("Particles", newSurvivor.transform);
        Add<ParticleSystem>(carousel.newCharacterButtonParticles);
        RawImage spotlight = Add<RawImage>(UI("SpotlightOverlay", movableCarousel.transform, Vector3.zero));
        spotlight.enabled = false;
        carousel.spotlightOverlay = spotlight;
        GameObject dummy = UI("EggRotationDummy", movableCarousel.transform, new Vector3(0f, -100f, 0f));
        carousel.eggRotationDummy = Anim(dummy);
        UI("EggRotationPivot", dummy.transform, Vector3.zero);
        // One egg crack per EggColour value, stored at that index.
        int eggColours = System.Enum.GetValues(typeof(Character.EggColour)).Length;
        carousel.eggCracks = new EggCrack[eggColours];
        for (int i = 0; i < eggColours; i++)
        {
            carousel.eggCracks[i] = MakeEggCrack("EggCrack_" + (Character.EggColour)i, movableCarousel.transform);
        }
        GameObject carouselClouds = Obj("CharouselClouds", carouselGo.transform, new Vector3(0f, -250f, 0f));
        SpriteChild("Cloud", carouselClouds.transform, Vector3.zero);
        carousel.clouds = carouselClouds;
        carousel.movableCharousel = movableCarousel;
        carousel.characterContainer = container;
        // The same 1200 as skyHeight, which sets the rig's height above.
        carousel.xPositionInSky = skyHeight;
        carousel.revealSpeed = 2f;
        carousel.minRevealSpeed = 0.4f;
        carousel.spacing = 150f;
        // One entry per character prefab, in the order Make built them, all enabled.
        carousel.reorderableCharacters = new List<ReorderableCharacter>();
        foreach (GameObject character in p.characters)
        {
            carousel.reorderableCharacters.Add(new ReorderableCharacter { character = character.GetComponent<Character>(), isEnabled = true });
        }

        // ---- Scripts whose Start reads PathfinderAI.instance.
        ObstacleManager obstacles = Add<ObstacleManager>(Obj("ObstacleManager", null));
        // Three weights, one for each obstacle in a theme group, summing to 1.
        obstacles.obstacleSpawnWeights = new float[] { 0.5f, 0.3f, 0.2f };
        PickupManager pickups = Add<PickupManager>(Obj("PickupManager", null));
        pickups.currencyPickup = p.coin;
        pickups.weatherPickups = p.weatherPickups;
        pickups.specialCurrencyChance = 0.1f;
        // One weight per weather pickup, in the order Make built them.
        pickups.weatherSpawnWeights = new float[] { 0.25f, 0.25f, 0.25f, 0.25f };
        Add<TornadoManager>(Obj("TornadoManager", null)).tornadoPrefab = p.tornado;
        RaycastManager raycast = Add<RaycastManager>(Obj("RaycastManager", null));

        // The UI coin beside the currency text.
        GameObject uiCoin = UI("UICoin", currencyBox.transform, new Vector3(-40f, 0f, 0f));
        // The UI coin sits on layer 5 with isUI set, so Commands.Map does not draw it as a coin.
        uiCoin.layer = HeldLayer;
        CurrencySpawn uiCurrency = Add<CurrencySpawn>(uiCoin);
        uiCurrency.isUI = true;
        uiCurrency.pickedUpAudioClips = p.coinClips;
        uiCurrency.specialPickedUpAudioClip = p.specialCoinClip;
        Add<Animation>(uiCoin);

        // ---- The camera rig and the main camera (local x = 0, which Earthquake shakes).
        GameObject rig = Obj("CameraRig", null, Vector3.zero);
        rig.transform.localEulerAngles = new Vector3(0f, 45f, 0f);
        Add<CameraFollow>(rig);
        // back = 20 x sqrt(0.5) ≈ 14.14, so the camera sits 14.14 above and 14.14 behind the point
        // (0, 1, 0) in rig space; pitched 45 degrees down, it looks straight at that point from
        // sqrt(2) x 14.14 = 20 units away.
        float back = CameraDistance * Mathf.Sqrt(0.5f);
        GameObject camGo = Obj("Main Camera", rig.transform, new Vector3(0f, LookHeight + back, -back));
        camGo.transform.localEulerAngles = new Vector3(45f, 0f, 0f);
        Tag(camGo, "MainCamera");
        Camera cam = Add<Camera>(camGo);
        cam.orthographic = true;
        cam.orthographicSize = 6f;
        cam.backgroundColor = themeColours[0];
        Add<CameraZoom>(camGo);
        ColorCorrectionCurves colourCurves = Add<ColorCorrectionCurves>(camGo);
        // Curve(0, 1) is the straight line from (0, 0) to (1, 1) with slope-1 tangents, which
        // leaves each channel unchanged.
        colourCurves.redChannel = Curve(0f, 1f);
        colourCurves.greenChannel = Curve(0f, 1f);
        colourCurves.blueChannel = Curve(0f, 1f);
        colourCurves.saturation = 1f;
        VignetteAndChromaticAberration vignette = Add<VignetteAndChromaticAberration>(camGo);
        vignette.intensity = 0.35f;
        weather.colorCurves = colourCurves;
        weather.vignette = vignette;
        // Each weather sprite is a child of the camera, 3 units in front of it and 0.6 alpha.
        weather.snowOverlaySprites = new SpriteRenderer[] { OverlaySprite("SnowSprite", camGo.transform) };
        weather.frostOverlaySprites = new SpriteRenderer[] { OverlaySprite("FrostSprite", camGo.transform) };
        weather.rainOverlaySprites = new SpriteRenderer[] { OverlaySprite("RainSprite", camGo.transform) };
        weather.windOverlaySprites = new SpriteRenderer[] { OverlaySprite("WindSprite", camGo.transform) };

        // The menu's clouds ride on the camera.
        GameObject clouds = Obj("Clouds", camGo.transform, new Vector3(0f, 4.5f, 8f));
        theme.clouds = new SpriteRenderer[]
        {
            SpriteChild("Cloud1", clouds.transform, new Vector3(-2f, 0f, 0f)),
            SpriteChild("Cloud2", clouds.transform, new Vector3(1.5f, 0.5f, 0f)),
            SpriteChild("Cloud3", clouds.transform, new Vector3(0f, -0.6f, 0f)),
        };

        // The PrefabHolder rides in the lower right corner of the view, on layer 5; its box (tagged
        // Block) is the touch area that starts a drag of the held block.
        GameObject holderGo = Obj("PrefabHolder", camGo.transform, new Vector3(2.3f, -4.4f, 6f));
        holderGo.layer = HeldLayer;
        Tag(holderGo, "Block");
        // A trigger cube 1.2 across at local (2.3, -4.4, 6) in camera space; the held tile below
        // it is drawn at 0.6 scale.
        BoxCollider holderBox = Box(holderGo, Vector3.zero, new Vector3(1.2f, 1.2f, 1.2f), true);
        PrefabHolder holder = Add<PrefabHolder>(holderGo);
        GameObject slot = Obj("HeldBlock", holderGo.transform);
        slot.layer = HeldLayer;
        slot.transform.localScale = Vector3.one * 0.6f;
        holder.outlinePrefab = p.outline;
        // Five weights in the tile group order corner, T, straight, cross, dead end, summing to 1.
        holder.spawnWeights = new float[] { 0.25f, 0.2f, 0.3f, 0.1f, 0.15f };
        holder.parentOfPrefab = slot.transform;
        // The holder starts with the tiles of theme 0.
        holder.prefabs = p.tileGroups[0].objArray;
        raycast.prefabHolder = holder;
        raycast.prefabHolderCollider = holderBox;
        // Layers 0, 5 and 8 give the mask 1 + 32 + 256 = 289.
        raycast.layerMask = (1 << 0) | (1 << HeldLayer) | (1 << OutlineLayer);

        // ---- MenuControl's fields.
        menu.clouds = clouds.transform;
        menu.genericCurrencyPrefab = p.coin;
        menu.gameUICanvas = gameCanvas;
        menu.menuUICanvas = menuCanvas;
        menu.movableGameUICanvas = movableUI.transform;
        menu.fadingOverlayImage = fadeImage;
        menu.tapToPlayText = tapText;
        menu.tipGiver = tips;
        menu.HighScoreShare = share;
        menu.optionsPage = page;
        menu.purchaser = purchaser;
        menu.currencyText = currencyText;
    }

    // A world-space canvas turned to face the main camera, in UI units of 0.01.
    static void FaceCamera(GameObject go)
    {
        // The 45 degree pitch and 45 degree yaw match the camera's pitch and its rig's yaw, so the
        // canvas faces the camera square on; at 0.01 scale, 100 UI units make one world unit.
        go.transform.localEulerAngles = new Vector3(45f, 45f, 0f);
        go.transform.localScale = Vector3.one * 0.01f;
    }

    static AnimationCurve Curve(float start, float end)
    {
        // Two keys at times 0 and 1, with in and out tangents of 1 at both ends.
        return new AnimationCurve(new Keyframe(0f, start, 1f, 1f), new Keyframe(1f, end, 1f, 1f));
    }

    static RawImage Overlay(string name, Transform parent)
    {
        RawImage r = Add<RawImage>(UI(name, parent, Vector3.zero));
        r.color = new Color(1f, 1f, 1f, 0.6f);
        return r;
    }

    static SpriteRenderer OverlaySprite(string name, Transform camera)
    {
        SpriteRenderer sr = SpriteChild(name, camera, new Vector3(0f, 0f, 3f));
        sr.color = new Color(1f, 1f, 1f, 0.6f);
        return sr;
    }

    static Animator Tip(string name, string tipKey, string text, AnimationClip clip)
    {
        GameObject go = UI(name, null, Vector3.zero);
        FaceCamera(go);
        MakeCanvas(go, RenderMode.WorldSpace);
        // The whole tip is one world-space canvas with its own Image and Button, so a tap anywhere
        // on it calls DismissTip.
        Animator anim = Anim(go, clip);
        DismissTutorial dismiss = Add<DismissTutorial>(go);
        dismiss.tipKey = tipKey;
        Add<Image>(go).sprite = new Sprite();
        Add<Button>(go).onClick.AddCall(dismiss, "DismissTip");
        Label("Text", go.transform, new Vector3(0f, 60f, 0f), text);
        go.SetActive(false);
        return anim;
    }

    // A death screen offer panel: its text first (DeathScreen reads the first Text), then its button.
    static GameObject Panel(string name, Transform parent, string text, string buttonName, string buttonText, out Button button)
    {
        // The panel sits 20 units up on the death screen, with its text 40 above the panel's
        // centre and its button 40 below.
        GameObject panel = UI(name, parent, new Vector3(0f, 20f, 0f));
        Label("Text", panel.transform, new Vector3(0f, 40f, 0f), text);
        button = Btn(buttonName, panel.transform, new Vector3(0f, -40f, 0f), buttonText);
        return panel;
    }

    static RopeRenderer Rope(string name, Transform parent, Transform source, Transform target)
    {
        GameObject go = UI(name, parent, Vector3.zero);
        // The rope is a brown Image whose ends RopeRenderer takes from source and target.
        Add<Image>(go).color = new Color(0.55f, 0.4f, 0.25f, 1f);
        RopeRenderer rope = Add<RopeRenderer>(go);
        rope.source = source;
        rope.target = target;
        return rope;
    }

    // An egg that hatches: its animator (the hatch clip's events call it) and five shell pieces.
    static EggCrack MakeEggCrack(string name, Transform parent)
    {
        GameObject go = UI(name, parent, new Vector3(0f, -50f, 0f));
        EggCrack egg = Add<EggCrack>(go);
        // The hatch clip lasts 3 s: rocking starts at 0.2 s, then the right, top, left and extra
        // pieces launch at 1.4, 1.6, 1.8 and 2.0 s.
        egg.anim = Anim(go, Clip("hatch", 3f,
            0.2f, "PlayRocking", 1.4f, "LaunchRightPiece", 1.6f, "LaunchTopPiece", 1.8f, "LaunchLeftPiece", 2f, "LaunchExtraPiece"));
        // Each Shard call also fills the matching collider field through its out parameter.
        egg.mainRB = Shard("Main", go.transform, out egg.mainCol);
        egg.leftRB = Shard("Left", go.transform, out egg.leftCol);
        egg.rightRB = Shard("Right", go.transform, out egg.rightCol);
        egg.topRB = Shard("Top", go.transform, out egg.topCol);
        egg.extraRB = Shard("Extra", go.transform, out egg.extraCol);
        go.SetActive(false);
        return egg;
    }

    static Rigidbody2D Shard(string name, Transform parent, out Collider2D col)
    {
        GameObject go = Obj(name, parent);
        Add<SpriteRenderer>(go).sprite = new Sprite();
        Rigidbody2D rb = Add<Rigidbody2D>(go);
        // Shards start kinematic with no gravity, so they hold still until a script moves them.
        rb.gravityScale = 0f;
        rb.isKinematic = true;
        col = Add<Collider2D>(go);
        return rb;
    }

    // SpawnStartWorld.setups: four layouts (one per turn of the start tile), each with radii 1 to 4
    // holding 8 x radius pairs of (tile index, rotation index).
    static MultiMultiMultiDimensionalInts[] StartWorldSetups()
    {
        MultiMultiMultiDimensionalInts[] setups = new MultiMultiMultiDimensionalInts[4];
        for (int s = 0; s < 4; s++)
        {
            MultiMultiDimensionalInts[] radii = new MultiMultiDimensionalInts[4];
            for (int r = 1; r <= 4; r++)
            {
                MultiDimensionalInts[] pairs = new MultiDimensionalInts[8 * r];
                for (int k = 0; k < pairs.Length; k++)
                {
                    // The tile index runs 0 to 4, one for each tile in a group, and the rotation
                    // index runs 0 to 3; for s = 1, r = 1, k = 2 the pair is (6 + 1 + 1) % 5 = 3
                    // and (2 + 2 + 1) % 4 = 1.
                    pairs[k] = new MultiDimensionalInts { intArray = new int[] { (k * 3 + r + s) % 5, (k + 2 * s + r) % 4 } };
                }
                // Radius r is stored at index r - 1, so each setup holds 8 + 16 + 24 + 32 = 80
                // pairs in all.
                radii[r - 1] = new MultiMultiDimensionalInts { multiIntsArray = pairs };
            }
            setups[s] = new MultiMultiMultiDimensionalInts { multiMultiIntsArray = radii };
        }
        return setups;
    }
}
