/*
 * Drives one tile: Rotate turns its mesh a quarter at a time, the Open methods map the four local
 * open flags to world sides through rotationIndex, and the tile leaves by falling or flying away.
 * Static fields hold state shared by all tiles: the shrinking fall delay, the freeze and
 * shortened-delay modes, the test-track rotation list and cached scene objects. Awake and Start
 * must run, by Unity or through Setup, before RandomizeRotation, Rotate or Fall, since those read
 * the cached components and the rotations table. Fall and FlyAway tell the pathfinder and
 * PrefabHolder when a tile leaves play.
 */
using System;
using System.Collections;
using UnityEngine;

public class RotateBlock : MonoBehaviour
{
    /// <------- Static Variables ------->
    public static float LONG_FALL_DELAY = 5.0f;
    /// <summary>
    /// Floor that fallDelay shrinks toward in SteppedOn; IncreaseFallTime and ReduceFallTime
    /// overwrite it for a while, and NormalFallTime puts back the saved value.
    /// </summary>
    public static float SHORT_FALL_DELAY = 3.0f;
    /// <summary>
    /// Value Begin resets fallDelay to, so the first steps of a run wait longest.
    /// </summary>
    private static float START_FALL_DELAY = 6.5f;
    /// <summary>
    /// Launch speed in FlyAway; the direction is normalized, so the speed is exactly this.
    /// </summary>
    private static float flyAwaySpeed = 6.5f;
    /// <summary>
    /// Bound of the random spin about Y in FlyAway, picked between -800 and 800.
    /// </summary>
    private static float flyAwayTorque = 800f;
    /// <summary>
    /// Value ReduceFallTime puts into SHORT_FALL_DELAY; with 0, SteppedOn keeps taking 0.5 off
    /// fallDelay each step until it reaches 0.
    /// </summary>
    private static float ReducedShortFallDelay = 0f;
    /// <summary>
    /// While true, Fall(false) is put off a second at a time instead of dropping the tile;
    /// Fall(true) ignores it.
    /// </summary>
    private static bool FreezingBlocks = false;
    /// <summary>
    /// True while SHORT_FALL_DELAY holds an altered value, so the next alteration restores first
    /// instead of saving the altered value as normal.
    /// </summary>
    private static bool FallDelayAltered = false;
    /// <summary>
    /// Distance in world units beyond which CheckTooFarFromPlayer drops the tile at once.
    /// </summary>
    private static float MAX_DISTANCE_FROM_PLAYER = 5;
    /// <summary>
    /// FlyAway keeps launch directions at least 50 degrees away from this vector.
    /// </summary>
    private static Vector3 straightToCameraVector = new Vector3(-45, 62.5f, -45);
    /// <summary>
    /// World rotation every decoration is forced back to, so turning the tile never turns its
    /// decorations.
    /// </summary>
    private static Vector3 environmentGlobalEulers = new Vector3(-90f, 0f, 0f);
    /// <summary>
    /// Animators switched off by IncreaseFallTime, kept so NormalFallTime can switch the same ones
    /// back on.
    /// </summary>
    private static ArrayList blockAnimsInWorld = new ArrayList();
    /// <summary>
    /// Rotation indices for the test track, taken from the front by RandomizeRotation; null until
    /// first filled.
    /// </summary>
    private static ArrayList blockChanceStack;

    public static void SetupTestTrack()
    {
        // Each entry becomes, in order, the rotationIndex (0 to 3) of one test-track tile.
        int[] possibleStacks = {   1,1,3,2,3,0,2,2,1,3,2,3,1,0,2,3,1,3,2,3,0,2,2,
									1,3,2,3,1,0,2,1,1,3,2,3,0,2,2,1,3,2,3,1,0,2,
									3,1,3,2,3,0,2,2,1,3,2,3,1,0,2,
								};
        // The reused list is cleared so a refill starts over instead of appending after leftover
        // entries.
        if (blockChanceStack == null)
        {
            blockChanceStack = new ArrayList();
        }
        else
        {
            blockChanceStack.Clear();
        }
        foreach (int chance in possibleStacks)
        {
            blockChanceStack.Add(chance);
        }
    }

    public static void Begin()
    {
        // Restarts the shrinking delay for a new run; SteppedOn then takes it down 0.5 per call.
        fallDelay = START_FALL_DELAY;
    }

    /// <------- Head Variables ------->
    private Vector3 flyingAwayScale;
    /// <summary>
    /// Tile-to-camera distance when FlyAway began; Update scales the tile by how much closer it has
    /// come.
    /// </summary>
    private float startDistance;
    private static Camera mainCam;

    /// <summary>
    /// Chance, once currency has spawned in BlockPlaced, that it is made special.
    /// </summary>
    [Range(0f, 1f)]
    public float specialCurrencyChance;

    /// <------- Init Variables ------->
    private Transform[] environment;

    /// <---- Static In-Game Variables ---->
    private static float fallDelay;
    /// <summary>
    /// SHORT_FALL_DELAY saved before an alteration, restored by NormalFallTime.
    /// </summary>
    private static float NormalShortFallDelay;
    private static PathfinderAI pathfinder;
    public static RotateBlock lastRotatedRotateBlock;
    private static Transform player;
    private static GameObject genericCurrency;

    /// <--- Block Specific Variables ------>

    [SerializeField]
    private bool openLocalNorth, openLocalSouth, openLocalEast, openLocalWest;
    public bool allowDeadEnds, deadEnd;

    /// <----- Private Variables ----->
    private Transform blockTransform;
    private bool rotating;
    /// <summary>
    /// startYRotation is the mesh's Y angle when the latest press came in, goalYRotation the target
    /// quarter angle, and rotationProgress the 0-to-1 lerp factor Update advances.
    /// </summary>
    private float startYRotation, goalYRotation, rotationProgress;
    /// <summary>
    /// Counted up by Rotate and reset to 0 by Update when the turn ends.
    /// </summary>
    private int presses;
    private int[] rotations;
    /// <summary>
    /// Current quarter turn, 0 to 3; indexes rotations and decides how local open flags map to
    /// world sides.
    /// </summary>
    private int rotationIndex;
    private Collider col;
    private Rigidbody rb;
    private Block block;
    private Animator anim;
    [Range(0f, 1f)]
    public float currencySpawnRate = 0.2f;
    public bool canRotate = true;

    /// <summary>
    /// calledSetup makes Unity's own Awake and Start return early once Setup has run them;
    /// shouldRandomize makes Start pick a rotation.
    /// </summary>
    private bool flyingAway, calledSetup, shouldRandomize;
    /// <summary>
    /// Added to rotationProgress per second, so a turn takes about 1 / 2.75 = 0.36 seconds.
    /// </summary>
    private float rotationSpeed = 2.75f;

    private static RotateBlock startRB;
    /// <summary>
    /// Whether the start tile opens north or south, read once per run in RandomizeRotation until
    /// Reset clears verticalSet.
    /// </summary>
    private static bool vertical, verticalSet = false;

    private AudioSource rotationAudioSource, fallAudioSource, flyAwayAudioSource;

    // Use this for initialization
    void Awake()
    {
        // Setup calls Awake itself, so either guard stops a second call from fetching components
        // again and adding another set of audio sources.
        if (calledSetup || col != null)
        {
            return;
        }
        if (mainCam == null)
        {
            mainCam = Camera.main;
        }
        col = GetComponent<Collider>();
        rb = GetComponent<Rigidbody>();
        anim = GetComponent<Animator>();
        rotationAudioSource = SoundSystem.AddAudio(SoundSystem.instance.blockRotationAudioClip,
                                                   gameObject,
                                                   1f, 1.3f, false, false, true, 7f);
        fallAudioSource = SoundSystem.AddAudio(SoundSystem.instance.blockFallAudioClip,
                                                   gameObject,
                                                   1f, 0.5f, false, false, false, 7f);
        flyAwayAudioSource = SoundSystem.AddAudio(SoundSystem.instance.blockFlyAwayClip,
                                                   gameObject,
                                                   0.5f, 1f, false, false, false, 7f);
    }

    void Start()
    {
        // After Setup has run Start, Unity's own Start call returns here.
        if (calledSetup)
        {
            return;
        }
        if (pathfinder == null)
        {
            pathfinder = PathfinderAI.instance;
        }
        if (genericCurrency == null)
        {
            genericCurrency = MenuControl.instance.genericCurrencyPrefab;
        }
        // Quarter angles indexed by rotationIndex; Rotate and RandomizeRotation read them, so
        // Start must run first.
        rotations = new int[4];
        rotations[0] = 0;
        rotations[1] = 90;
        rotations[2] = 180;
        rotations[3] = 270;
        // The first MeshRenderer's transform is what turns; the root transform only gets the small
        // dip during a turn.
        blockTransform = gameObject.GetComponentInChildren<MeshRenderer>().gameObject.transform;
        // Only tiles prepared through Setup pick a starting rotation here.
        if (shouldRandomize)
        {
            RandomizeRotation();
        }
        player = pathfinder.transform;
        // Fills the test-track list on the first tile when that mode is on.
        if (Settings.usingTestTrack && blockChanceStack == null)
        {
            SetupTestTrack();
        }
    }

    /// <summary>
    /// Runs Awake and Start at once with randomizing on, so the tile is usable in the frame it is
    /// made; calledSetup is set last so those two calls are not skipped.
    /// </summary>
    public void Setup()
    {
        shouldRandomize = true;
        Awake();
        Start();
        calledSetup = true;
    }

    public static void IncreaseFallTime(float duration)
    {
        // Restoring first keeps NormalShortFallDelay the unaltered value when boosts overlap: base
        // 3 with two calls of 2 gives 5, not 7.
        if (FallDelayAltered)
        {
            NormalFallTime();
        }
        // Turns off the animator of every tile now in play and keeps each for NormalFallTime.
        foreach (Block block in PrefabHolder.blocksInWorld)
        {
            Animator anim = block.GetRotateBlock().gameObject.GetComponent<Animator>();
            if (anim != null)
            {
                anim.enabled = false;
                blockAnimsInWorld.Add(anim);
            }
        }
        NormalShortFallDelay = SHORT_FALL_DELAY;
        // For example 3 + 2 gives a floor of 5, and SteppedOn lifts any lower fallDelay up to it.
        SHORT_FALL_DELAY += duration;
        FallDelayAltered = true;
        FreezingBlocks = true;
    }

    public static void NormalFallTime()
    {
        SHORT_FALL_DELAY = NormalShortFallDelay;
        FallDelayAltered = false;
        FreezingBlocks = false;
        // The null check skips animators destroyed along with their tiles during the freeze.
        foreach (Animator anim in blockAnimsInWorld)
        {
            if (anim != null)
            {
                anim.enabled = true;
            }
        }
        blockAnimsInWorld.Clear();
    }

    public static void ReduceFallTime()
    {
        if (FallDelayAltered)
        {
            NormalFallTime();
        }
        // Unlike IncreaseFallTime, this leaves FreezingBlocks and the animators alone.
        NormalShortFallDelay = SHORT_FALL_DELAY;
        SHORT_FALL_DELAY = ReducedShortFallDelay;
        FallDelayAltered = true;
    }

    public void SetEnvironment(SpawnEnvironment[] spawners)
    {
        // First pass counts decorations that actually spawned, so the array has no empty slots.
        int count = 0;
        foreach (SpawnEnvironment spawner in spawners)
        {
            if (spawner.child != null)
            {
                count++;
            }
        }
        int x = 0;
        environment = new Transform[count];
        // The loop ends on x, the number filled, so it stops after the last spawned child.
        for (int i = 0; x < count; i++)
        {
            if (spawners[i].child != null)
            {
                environment[x] = spawners[i].child.transform;
                // Decorations keep one world rotation, and each is mirrored with a 50% chance.
                environment[x].eulerAngles = environmentGlobalEulers;
                if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
                {
                    environment[x].gameObject.GetComponentInChildren<SpriteRenderer>().flipX = true;
                }
                x++;
            }
        }
    }

    public static void Reset()
    {
        // Refills the test-track list and makes the next straight read the start tile's
        // orientation again.
        SetupTestTrack();
        verticalSet = false;
    }

    public static void RefreshPathfinder()
    {
        // Needed when a new PathfinderAI replaces the cached one; player follows its transform.
        pathfinder = PathfinderAI.instance;
        player = pathfinder.transform;
    }

    public void BlockPlaced()
    {
        // From 5 seconds after placing, checks every 5 seconds whether the player has moved too
        // far away.
        InvokeRepeating("CheckTooFarFromPlayer", 5f, 5f);
        // With the default rate 0.2, about one tile in five gets currency, and only if its grid
        // cell has no pickup yet.
        if (UnityEngine.Random.Range(0f, 1f) < currencySpawnRate)
        {
            int[] coordinates = block.GetCoordinates();
            if (PickupManager.GetPickupAt(coordinates[0], coordinates[1]) == null)
            {
                GameObject currency = Instantiate(genericCurrency, transform);
                currency.transform.localPosition = new Vector3(0f, 1.2f, 0f);
                currency.transform.localEulerAngles = new Vector3(45f, 45f, 0f);
                currency.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                Transform[] transforms = currency.GetComponentsInChildren<Transform>();
                foreach (Transform child in transforms)
                {
                    // Layer 2 is Unity's built-in Ignore Raycast layer, so raycasts pass through
                    // the currency.
                    child.gameObject.layer = 2;
                }
                CurrencySpawn cs = currency.GetComponentInChildren<CurrencySpawn>();
                if (UnityEngine.Random.Range(0f, 1f) < specialCurrencyChance)
                {
                    cs.MakeSpecial();
                }
                cs.StartAnimation();
            }
        }
    }

    public Block GetBlock()
    {
        return block;
    }

    public void SetBlock(Block block)
    {
        this.block = block;
    }

    void Update()
    {
        if (flyingAway)
        {
            // Scale grows by a third of the distance gained toward the camera: starting at 10 and
            // now at 7 gives 1, so the scale doubles; moving away shrinks it.
            float deltaDistance = startDistance - Vector3.Distance(transform.position, mainCam.transform.position);
            deltaDistance /= 3;
            transform.localScale = flyingAwayScale + (flyingAwayScale * deltaDistance);
        }
        else if (rotating)
        {
            // Turn finished: snap to the exact quarter angle, lift the tile back to y 0 and let
            // the pathfinder recompute with the new openings.
            if (rotationProgress > 1f)
            {
                blockTransform.localEulerAngles = new Vector3(-90f, goalYRotation, 0f);
                transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
                presses = 0;
                rotating = false;
                rotationProgress = 0f;
                pathfinder.RefreshPath();
            }
            else
            {
                rotationProgress += Time.deltaTime * rotationSpeed;
                // Wrapping keeps the lerp going forward: from 270 to goal 0 it runs 270 to 360
                // instead of back through 180.
                float floatRoundedTarget = goalYRotation;
                if (floatRoundedTarget < startYRotation)
                {
                    floatRoundedTarget += 360;
                }
                blockTransform.localEulerAngles = new Vector3(-90f, Mathf.Lerp(startYRotation, floatRoundedTarget, rotationProgress), 0f);
            }

            // Decorations are children and would turn with the tile; resetting each frame holds
            // them at their fixed world angle.
            foreach (Transform t in environment)
            {
                t.eulerAngles = environmentGlobalEulers;
            }
        }
    }


    /// <summary>
    /// Each Open method maps a world side to a local flag through rotationIndex; at index 1 (90
    /// degrees) north reports the local west side, and an index outside 0 to 3 reports closed.
    /// </summary>
    public bool OpenNorth()
    {
        switch (rotationIndex)
        {
            case (0):
                return openLocalNorth;
            case (1):
                return openLocalWest;
            case (2):
                return openLocalSouth;
            case (3):
                return openLocalEast;
            default:
                return false;
        }
    }
    public bool OpenSouth()
    {
        switch (rotationIndex)
        {
            case (0):
                return openLocalSouth;
            case (1):
                return openLocalEast;
            case (2):
                return openLocalNorth;
            case (3):
                return openLocalWest;
            default:
                return false;
        }
    }
    public bool OpenEast()
    {
        switch (rotationIndex)
        {
            case (0):
                return openLocalEast;
            case (1):
                return openLocalNorth;
            case (2):
                return openLocalWest;
            case (3):
                return openLocalSouth;
            default:
                return false;
        }
    }
    public bool OpenWest()
    {
        switch (rotationIndex)
        {
            case (0):
                return openLocalWest;
            case (1):
                return openLocalSouth;
            case (2):
                return openLocalEast;
            case (3):
                return openLocalNorth;
            default:
                return false;
        }
    }

    private void CheckTooFarFromPlayer()
    {
        // Fall(true) skips the fall sound and destroys the tile at once.
        float playerDistance = Vector3.Distance(transform.position, player.position);
        if (playerDistance > MAX_DISTANCE_FROM_PLAYER)
        {
            Fall(true);
        }
    }

    public void RandomizeRotation()
    {
        // While the first STRAIGHTS_AT_START start tiles are placed, each rotation follows the
        // start tile instead of being random.
        if (PrefabHolder.startBlocksPlaced > 0 && PrefabHolder.startBlocksPlaced <= PrefabHolder.STRAIGHTS_AT_START)
        {
            if (!verticalSet)
            {
                Block startBlock = PrefabHolder.GetStartBlock();
                if (startBlock != null)
                {
                    RotateBlock startRB = startBlock.GetRotateBlock();
                    vertical = startRB.OpenNorth() || startRB.OpenSouth();
                    verticalSet = true;
                }
            }
            // 0 when the start tile opens north or south, else 1; the fourth start tile gets one
            // more quarter.
            rotationIndex = vertical ? 0 : 1;
            if (PrefabHolder.startBlocksPlaced == 4)
            {
                rotationIndex++;
            }
        }
        else if (Settings.usingTestTrack)
        {
            if (blockChanceStack == null || blockChanceStack.Count == 0)
            {
                SetupTestTrack();
            }
            // Each test-track tile removes one entry from the front of the list; a used-up list
            // starts again.
            rotationIndex = (int)blockChanceStack[0];
            blockChanceStack.RemoveAt(0);
        }
        else
        {
            // The integer Range excludes the top, so this gives 0 to 3.
            rotationIndex = UnityEngine.Random.Range(0, 4);
        }
        // Applied directly with no animation; decorations are then reset to their world angle.
        blockTransform.localEulerAngles = new Vector3(-90f, rotations[rotationIndex], 0f);
        if (environment != null)
        {
            foreach (Transform t in environment)
            {
                t.eulerAngles = environmentGlobalEulers;
            }
        }
    }

    public void DelayThenFall()
    {
        // Total wait before the rumble is LONG_FALL_DELAY plus the current fallDelay, e.g. 5 + 6.5
        // on the first step of a run.
        Invoke("SteppedOn", LONG_FALL_DELAY);
    }

    public void SteppedOn()
    {
        // Each step takes 0.5 off but not past the floor: 6.5 reaches 3.0 after seven steps; if
        // the floor was raised above fallDelay, the second check lifts it.
        if (fallDelay > SHORT_FALL_DELAY)
        {
            fallDelay -= 0.5f;
        }
        if (fallDelay < SHORT_FALL_DELAY)
        {
            fallDelay = SHORT_FALL_DELAY;
        }
        Invoke("Rumble", fallDelay);
    }

    private void Rumble()
    {
        anim.Play("BlockRumble");
    }

    private void CheckVibration()
    {
        // Polls ten times a second until this tile is the first entry of the pathfinder's path,
        // then vibrates once and stops.
        InvokeRepeating("VibrateIfValid", 0f, 0.1f);
    }


    void VibrateIfValid()
    {
        Block[] path = PathfinderAI.instance.path;
        if (path != null && path.Length > 0 && PathfinderAI.instance.path[0].GetRotateBlock() == this)
        {
            Handheld.Vibrate();
            CancelInvoke("VibrateIfValid");
        }
    }

    /// <summary>
    /// Parameterless overload so Invoke can call it by name; it is the non-instant fall.
    /// </summary>
    private void Fall()
    {
        Fall(false);
    }

    public void Fall(bool instantDestroy, bool playingGame = true)
    {
        // During a freeze, a normal fall retries every second until the freeze ends.
        if (!instantDestroy && FreezingBlocks)
        {
            Invoke("Fall", 1f);
        }
        else
        {
            // Cancels all pending Invoke calls on this tile, including the distance checks, the
            // rumble and a frozen-fall retry.
            CancelInvoke();
            // Tiles that never went through Setup play the fall sound at volume 0.7.
            if (!calledSetup)
            {
                fallAudioSource.volume = 0.7f;
            }
            if (!instantDestroy)
            {
                fallAudioSource.Play();
            }
            // playingGame false leaves the pathfinder and PrefabHolder alone, for tiles that were
            // never part of play.
            if (playingGame)
            {
                PrefabHolder.blocksInWorld.Remove(block);
                pathfinder.RefreshPath();
                PrefabHolder.RecheckCurrentLines();
            }
            // Gravity takes over and the collider is off, so the tile drops through whatever is
            // below it.
            rb.isKinematic = false;
            rb.useGravity = true;
            col.enabled = false;
            anim.enabled = false;
            if (instantDestroy)
            {
                Destroy(gameObject);
            }
            else
            {
                // A normal fall gets 3 seconds of visible falling before the object is destroyed.
                Invoke("Delete", 3f);
            }
        }
    }

    public void FlyAway()
    {
        flyingAway = true;
        flyingAwayScale = transform.localScale;
        startDistance = Vector3.Distance(transform.position, mainCam.transform.position);
        // Like Fall, this cancels pending Invoke calls and removes the tile from play.
        CancelInvoke();
        PrefabHolder.blocksInWorld.Remove(block);
        pathfinder.RefreshPath();
        PrefabHolder.RecheckCurrentLines();
        rb.isKinematic = false;
        rb.freezeRotation = false;
        col.enabled = false;
        anim.enabled = false;
        rb.angularVelocity = new Vector3(0f, UnityEngine.Random.Range(-flyAwayTorque, flyAwayTorque), 0f);
        Vector3 randomDir;
        // Draws normalized directions with y at 0 or above until one is at least 50 degrees off
        // straightToCameraVector.
        do
        {
            randomDir = Vector3.Normalize(new Vector3(UnityEngine.Random.Range(-1f, 1f),
                                                   UnityEngine.Random.Range(0f, 1f),
                                                   UnityEngine.Random.Range(-1f, 1f)));
        }
        while (Vector3.Angle(randomDir, straightToCameraVector) < 50f);
        rb.velocity = randomDir * flyAwaySpeed;
        if (blockTransform != null)
        {
            blockTransform.localEulerAngles = new Vector3(-95f, 0f, 0f);
        }
        flyAwayAudioSource.Play();
        rotationAudioSource.Play();
        Invoke("Delete", 2f);
    }

    private void Delete()
    {
        Destroy(gameObject);
    }

    public void Rotate()
    {
        if (canRotate)
        {
            rotationAudioSource.Play();
            TutorialManager.BlockRotated();
            lastRotatedRotateBlock = this;
            Block.lastPlacedBlock = null;
            presses++;
            // A new turn lowers the tile to y -0.05; Update raises it back when the turn ends.
            if (!rotating)
            {
                transform.position = new Vector3(transform.position.x, -0.05f, transform.position.z);
                rotating = true;
            }
            // Pressing mid-turn restarts progress from the mesh's current angle toward the next
            // quarter, so quick presses chain into one turn.
            rotationProgress = 0;
            startYRotation = blockTransform.localEulerAngles.y;
            // Advances one quarter, wrapping 3 back to 0.
            rotationIndex = (rotationIndex + 1) % 4;
            goalYRotation = rotations[rotationIndex];
        }
    }
}
