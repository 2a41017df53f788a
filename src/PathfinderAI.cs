/*
 * Moves a character block by block along a path of Blocks and plays its walk animations and speed
 * ramp. It also runs the three ways a run ends: falling, flying away and burning up. Update
 * decides each frame: below height 0.8 it handles the fall; otherwise it steers back to path[0]
 * while returningToRoot is set, or walks toward path[1]. CheckProgress drops path[0] once the next
 * block is reached and calls RefreshPath when one block remains; RefreshPath rebuilds the path by
 * depth-first search over windmill blocks whose open sides face each other. Walk speed,
 * previousBlock and instance are static and shared, so SetInstance must run before BeginNew, Reset
 * or the speed methods, which all act through instance.
 */
using UnityEngine;

public class PathfinderAI : MonoBehaviour
{
    /// <summary>
    /// Added to walkSpeed per second of walking while it is below fullWalkSpeed; at 0.005 the climb
    /// from 0.6 to 1.2 takes about 120 seconds.
    /// </summary>
    private static float SPEED_ACCELERATION = 0.005f;
    
    private static float flyAwaySpeed = 10f;
    private static float flyAwayTorque = 800f;
    /// <summary>
    /// FlyAway rejects any random launch direction within 50 degrees of this vector.
    /// </summary>
    private static Vector3 straightToCameraVector = new Vector3(-45f, 62.5f, -45f);
    
    /// <summary>
    /// Recorded by FlyAway at launch, together with startDistance, the distance to the main camera.
    /// </summary>
    Vector3 flyingAwayScale;
    float startDistance;
    static Camera mainCam;
    
    /// <summary>
    /// -1 means unset; the first Awake sets it to walkSpeed / 0.65, about 1.846 for the default
    /// 1.2, and Walk multiplies it by speedProgress.
    /// </summary>
    public static float animSpeed = -1f;
    
    /// <summary>
    /// Base speed in units per second, before speedProgress scales it; Begin drops it to
    /// startWalkSpeed and Walk raises it toward fullWalkSpeed.
    /// </summary>
    [SerializeField]
    public static float walkSpeed = 1.2f;
    private static float startWalkSpeed = 0.6f;
    /// <summary>
    /// fullWalkSpeed minus startWalkSpeed, 0.6 with the defaults, so the music speed passed in Walk
    /// runs from 0 at start speed to 1 at full speed.
    /// </summary>
    private static float SPEED_RANGE;
    private static float FastWalkSpeed = 1.4f;
    private static float SlowWalkSpeed = 0.4f;
    /// <summary>
    /// The walkSpeed saved by IncreaseSpeed or ReduceSpeed, which NormalSpeed restores.
    /// </summary>
    public static float normalWalkSpeed = 0f;
    static float fullWalkSpeed;
    /// <summary>
    /// True while walkSpeed holds the fast or slow value; a second change restores first, so
    /// normalWalkSpeed never captures a boosted or slowed value.
    /// </summary>
    bool speedAltered;
    public static float acceleration = 1f;
    /// <summary>
    /// Ramp factor that scales both movement and animation speed; it grows by acceleration per
    /// second in Walk, is cut at turns and is zeroed when idling at a dead end.
    /// </summary>
    private float speedProgress;
    Collider col;
    
    /// <summary>
    /// path[0] is the block stood on and path[1] the next target; a length of 1 is a dead end and
    /// null means nothing to walk.
    /// </summary>
    [HideInInspector]
    public Block[] path;
    /// <summary>
    /// Start of each path search; Begin sets it to the first world block and CheckProgress to each
    /// block reached.
    /// </summary>
    private Block rootBlock;
    /// <summary>
    /// The block last left, shared statically; ExpandTree skips the branch toward it at the root,
    /// and the windmill corner checks use it to see where the walker came from.
    /// </summary>
    public static Block previousBlock;
    private Rigidbody rb;
    /// <summary>
    /// Set when the fall torque is applied and also by FlyAway; once set, FlyAway, TouchedLava and
    /// RefreshPath do nothing.
    /// </summary>
    private bool addedTorque;
    /// <summary>
    /// While set, Update centres the character on path[0] before any further walking.
    /// </summary>
    private bool returningToRoot;
    
    [HideInInspector]
    public Animator anim;
    //animation id measurer
    private static int backLeftHash = Animator.StringToHash("base.backleft");
    /// <summary>
    /// Compared with the animator's fullPathHash in Walk to tell whether that walk state is already
    /// playing.
    /// </summary>
    private static int backRightHash = Animator.StringToHash("base.backright");
    private static int frontLeftHash = Animator.StringToHash("base.frontleft");
    private static int frontRightHash = Animator.StringToHash("base.frontright");
    //check which way the character is currently facing
    bool facingNorth;
    /// <summary>
    /// South starts true; ResetInstance and every turn in Walk leave exactly one facing flag set.
    /// </summary>
    bool facingSouth = true;
    bool facingWest;
    bool facingEast;
    
    /// <summary>
    /// Torque about Z applied once when a fall starts; its sign depends on the facing.
    /// </summary>
    private float fallRotationRate = 4.5f;
    Character character;
    
    public static PathfinderAI instance;
    
    private bool flyingAway;
    private bool burningUp;
    
    /// <summary>
    /// True while the menu landing and idle cycle runs; Update returns at once while it is set.
    /// </summary>
    private bool checkingStartAnim;
    
    private void Awake()
    {
        // Only the first Awake computes animSpeed, from the walkSpeed at that moment.
        if (animSpeed < 0f)
        {
            animSpeed = walkSpeed / 0.65f;
        }
    
        anim = GetComponentInChildren<Animator>();
        rb = GetComponent<Rigidbody>();
        character = GetComponent<Character>();
        col = GetComponent<Collider>();
        // A null mainCam marks the first Awake, so fullWalkSpeed captures the serialized walkSpeed
        // before Begin lowers it.
        if (mainCam == null)
        {
            mainCam = Camera.main;
            fullWalkSpeed = walkSpeed;
            SPEED_RANGE = fullWalkSpeed - startWalkSpeed;
        }
    }
    
    /// <summary>
    /// Makes the given pathfinder the one the static methods act on, then has each listed manager
    /// refresh its reference and copies the character's share face into the high score share
    /// sprite.
    /// </summary>
    public static void SetInstance(PathfinderAI instance)
    {
        PathfinderAI.instance = instance;
        CameraFollow.RefreshPathfinder();
        ObstacleManager.RefreshPathfinder();
        PickupManager.RefreshPathfinder();
        TornadoManager.RefreshPathfinder();
        RaycastManager.RefreshPathfinder();
        RotateBlock.RefreshPathfinder();
        CurrencySpawn.SetPrefab();
        HighScoreShare.instance.survivorFace.sprite = instance.GetCharacter().shareFace;
    }
    
    public Character GetCharacter()
    {
        return character;
    }
    
    public static void BeginNew()
    {
        instance.Begin();
    }
    
    void Begin()
    {
        // Stops the menu idle cycle so it cannot replace walk animations after the run starts.
        CancelInvoke("RefreshStartAnim");
        checkingStartAnim = false;
    
        // Pathfinding begins from the first block in the world list.
        rootBlock = (Block)PrefabHolder.blocksInWorld[0];
        enabled = true;
        CameraFollow.instance.enabled = true;
        walkSpeed = startWalkSpeed;
    }
    
    public static void Reset(bool setPosition = true)
    {
        instance.ResetInstance(setPosition);
    }
    
    private void ResetInstance(bool setPosition = true)
    {
        // Stops the menu idle cycle before clearing all movement and death state, so nothing from
        // the last run stays active.
        CancelInvoke("RefreshStartAnim");
        checkingStartAnim = false;
        
        facingNorth = facingSouth = facingEast = facingWest = false;
        facingSouth = true;
        if (burningUp)
        {
            // Colours are restored only after a burn, which is the only path that changed them
            // through character.BurnUp.
            character.RestoreColours();
        }
        addedTorque = flyingAway = burningUp = false;
        returningToRoot = false;
        path = null;
        PathfinderAI.previousBlock = null;
        character.Activate(setPosition);
    }
    
    /// <summary>
    /// For example, at walkSpeed 1.0 this saves 1.0 and sets 1.4; a ReduceSpeed call then first
    /// restores 1.0, saves it again and sets 0.4.
    /// </summary>
    public static void IncreaseSpeed()
    {
        if (instance.speedAltered)
        {
            NormalSpeed();
        }
        
        normalWalkSpeed = walkSpeed;
        walkSpeed = FastWalkSpeed;
        instance.speedAltered = true;
    }
    
    public static void NormalSpeed()
    {
        walkSpeed = normalWalkSpeed;
        instance.speedAltered = false;
    }
    
    public static void ReduceSpeed()
    {
        if (instance.speedAltered)
        {
            NormalSpeed();
        }
        
        normalWalkSpeed = walkSpeed;
        walkSpeed = SlowWalkSpeed;
        instance.speedAltered = true;
    }
    
    /// <summary>
    /// A falling start plays frontright almost at once and schedules no idle refresh, so
    /// OnCollisionEnter sees nothing pending and handles the landing; a standing start begins the
    /// idle cycle after 1.5 seconds.
    /// </summary>
    public void StartCheckingStartAnim(bool falling)
    {
        if (falling)
        {
            Invoke("PlayFrontRight", 0.01f);
        }
        else
        {
            Invoke("RefreshStartAnim", 1.5f);
        }
        
        checkingStartAnim = true;
    }
    
    void PlayFrontRight()
    {
        anim.Play("frontright");
    }
    
    /// <summary>
    /// Ends the menu cycle and settles on the front-right idle.
    /// </summary>
    public void StopCheckingStartAnim()
    {
        checkingStartAnim = false;
        CancelInvoke("RefreshStartAnim");
        anim.Play("idlefrontright");
    }
    
    /// <summary>
    /// Plays a random idle every 1.5 seconds by rescheduling itself; once this is no longer the
    /// active instance or checking has stopped, it clears the flag and the loop ends.
    /// </summary>
    private void RefreshStartAnim()
    {
        if (instance == this && checkingStartAnim)
        {
            switch (Random.Range(0, 4))
            {
                case 0:
                {
                    anim.Play("idlefrontright");
                    break;
                }
                
                case 1:
                {
                    anim.Play("idlefrontleft");
                    break;
                }
                
                case 2:
                {
                    anim.Play("idlebackright");
                    break;
                }
                
                case 3:
                {
                    anim.Play("idlebackleft");
                    break;
                }
            }
        
            Invoke("RefreshStartAnim", 1.5f);
        }
        else
        {
            checkingStartAnim = false;
        }
    }
    
    private void OnCollisionEnter()
    {
        // Only a collision with no refresh pending counts as the landing, so later bumps during
        // the idle cycle play no thud and unblock nothing.
        if (checkingStartAnim && !IsInvoking("RefreshStartAnim"))
        {
            SoundSystem.PlayCharacterNoise(-1);
            SoundSystem.PlayPlayerThud();
            CameraFollow.fallingAtMenu = false;
            MenuControl.instance.UnblockUI();
            anim.Play("idlefrontright");
            // The idle cycle starts 3 seconds after landing.
            Invoke("RefreshStartAnim", 3f);
        }
    }
    
    void Update()
    {
        if (checkingStartAnim ||  flyingAway || burningUp)
        {
            return;
        }
        
        // The fall check runs before any path walking, so a falling character never keeps walking.
        if (transform.position.y < 0.8f)
        {
            // The fall sound plays only on the first falling frame, because addedTorque is set
            // later in that same frame.
            if (!addedTorque)
            {
                SoundSystem.PlayPlayerFall();
            }
        
            CopeWithYourImminentDeath();
        }
        else if (returningToRoot && path != null && path.Length > 0)
        {
            //if you're standing outside the block you currently need to return to
            HandleReturningToRootWithRootToReturnTo();
        }
        //if there's a path, but you're currently on a tile you don't need to return to
        else if (path != null)
        {
            HandleWalkAlongPath();
        }
    }
    
    /// <summary>
    /// Works over several frames. The first frame locks the UI, tilts the character to (45, 45, 0)
    /// and adds one spin torque. Later frames hold the X and Y tilt while Z keeps spinning. Below y
    /// -5, with the camera still following, the camera pans down and the game ends; the camera is
    /// disabled and EndGame disables this component, so that branch runs once.
    /// </summary>
    private void CopeWithYourImminentDeath()
    {
        if (!RaycastManager.lockUI)
        {
            RaycastManager.lockUI = true;
            TutorialManager.HideAll();
        }
        //add falling rotation
        if (!addedTorque)
        {
            MenuControl.instance.DetachGameUI();
            transform.localEulerAngles = new Vector3(45f, 45f, 0);
            rb.angularVelocity = Vector3.zero;
            
            // South or east facing spins with negative Z torque; north or west with positive.
            if (facingSouth || facingEast)
            {
                rb.AddTorque(0f, 0f, -fallRotationRate);
            }
            else
            {
                rb.AddTorque(0f, 0f, fallRotationRate);
            }
            addedTorque = true;
    
            // The fall plays the animation 20% faster than the base rate, without speedProgress.
            anim.speed = animSpeed * 1.2f;
        }
        //pan downwards once you're far enough down that the end of the game has occurred
        else if (transform.position.y < -5f && CameraFollow.instance.enabled)
        {
            CameraFollow.instance.enabled = false;
            CameraFollow.instance.PanDown();
            
            EndGame();
        }
        else
        {
            transform.localEulerAngles = new Vector3(45f, 45f, transform.localEulerAngles.z);
        }
    }
    
    private void HandleReturningToRootWithRootToReturnTo()
    {
        //returning the ghost back to the path
        int[] topPathCoords = path[0].GetCoordinates();
        // The character first closes the x gap and then the z gap, each to within 0.02. For
        // example, at x 2.5 with the target at 3, it walks in direction 1 (+x) until within 0.02.
        float xToExpected = topPathCoords[0] - transform.position.x;
        float zToExpected = topPathCoords[1] - transform.position.z;
        
        if (Mathf.Abs(xToExpected) > 0.02)
        {
            if (xToExpected > 0)
            {
                Walk(1);
            }
            else
            {
                Walk(3);
            }
        }
        else if (Mathf.Abs(zToExpected) > 0.02)
        {
            // When the z leg starts, x snaps onto the block so the small x leftover does not
            // drift.
            transform.position = new Vector3(topPathCoords[0], transform.position.y, transform.position.z);
            if (zToExpected > 0)
            {
                Walk(0);
            }
            else
            {
                Walk(2);
            }
        }
        else
        {
            // The final snap puts the character exactly on the block centre before normal walking
            // resumes.
            transform.position = new Vector3(topPathCoords[0], transform.position.y,topPathCoords[1]);
            returningToRoot = false;
        }
    }
    
    /// <summary>
    /// Paths of length 0 do nothing here.
    /// </summary>
    private void HandleWalkAlongPath()
    {
        //if there's a set path to a goal
        if (path.Length > 1)
        {
            WalkToGoalOnPath();
        }
        //if there's no longer a path remaining (may be because you've finished a path, run out of steam or fallen)
        else if (path.Length == 1)
        {
            HandleAtDeadEnd();
        }
    }
    
    private void WalkToGoalOnPath()
    {
        //heading towards the next point on the path
        int[] pathCoords = path[0].GetCoordinates();
        // Consecutive path blocks are expected to differ by one step on one axis; x is tested
        // first, and if neither differs by exactly one, Walk is not called.
        int[] nextCoords = path[1].GetCoordinates();
        
        //get the direction of travel
        int xDirection = nextCoords[0] - pathCoords[0];
        int zDirection = nextCoords[1] - pathCoords[1];
            
        //then walk based on the point
        if (xDirection == 1)
        {
            Walk(1);
        }
        else if (xDirection == -1)
        {
            Walk(3);
        }
        else if (zDirection == 1)
        {
            Walk(0);
        }
        else if (zDirection == -1)
        {
            Walk(2);
        }
        
        // Runs after Walk so this frame's step can already reach or pass the target.
        CheckProgress(xDirection, zDirection);
    }
    
    private void HandleAtDeadEnd()
    {
        //need to check whether anywhere can be reached from here (if it's the last step in the path)
                    
        AnimatorStateInfo animInfo = anim.GetCurrentAnimatorStateInfo(0);
        //if on a windmill base
        if (path[0].GetRotateBlock() != null)
        {
            //need to check whether can walk off (have just left the windmill)
            CheckShouldWalkOffEdge();
        }
        
        // CheckShouldWalkOffEdge may have appended a dummy step, so the length is tested again
        // before treating this as a dead end.
        if (path.Length == 1)
        {
            HandleNowhereToGo();
        }
    }
    
    /// <summary>
    /// Disables Update, turns the collider on and freezes rotation on all three axes before telling
    /// the game controller the run is over.
    /// </summary>
    void EndGame()
    {
        enabled = false;
        col.enabled = true;
        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY;
        MenuControl.gameController.EndGame();
    }
    
    /// <summary>
    /// Appends at most one dummy step beyond the current windmill, in two stages. First it tests
    /// only the facing direction. If that side is open and no block lies there, the step continues
    /// straight ahead; for example, facing east on an east-open windmill at (3,4) with nothing east
    /// gives [(3,4), dummy (4,4)].
    /// </summary>
    private void CheckShouldWalkOffEdge()
    {
        //if able to walk in every direction, but walking in that direction leaves an edge, preemptively add a placeholder
        //to the path with a direction towards the edge
        //this stops the player from just walking off the windmil (yellow block) forever
        //or walking back onto the same windmill
    
        int openNorth = -1;
        // -1 means this side was not tested in the first stage; 0 or 1 stores the result so the
        // second stage does not ask again.
        int openEast = -1;
        int openSouth = -1;
        int openWest = -1;
        
        if (facingNorth)
        {
            openNorth = path[0].GetRotateBlock().OpenNorth() ? 1 : 0;
            if (openNorth == 1 && PrefabHolder.GetBlockNorthOf(path[0]) == null)
            {
                path = AddDummyBlock(path, 0, 1);
            }
        }
        else if (facingEast)
        {
            openEast = path[0].GetRotateBlock().OpenEast() ? 1 : 0;
            if (openEast == 1 && PrefabHolder.GetBlockEastOf(path[0]) == null)
            {
                path = AddDummyBlock(path, 1, 0);
            }
        }
        else if (facingSouth)
        {
            openSouth = path[0].GetRotateBlock().OpenSouth() ? 1 : 0;
            if (openSouth == 1 && PrefabHolder.GetBlockSouthOf(path[0]) == null)
            {
                path = AddDummyBlock(path, 0, -1);
            }
        }
        else if (facingWest)
        {
            openWest = path[0].GetRotateBlock().OpenWest() ? 1 : 0;
            if (openWest == 1 && PrefabHolder.GetBlockWestOf(path[0]) == null)
            {
                path = AddDummyBlock(path, -1, 0);
            }
        }
        
        //if still the end of the path
        if (path.Length == 1)
        {
            //check directions in which the windmill is open not yet checked and if path opens there, add preemptive dummyblock
    
            bool windmillOpenNorth = openNorth == -1 ? path[0].GetRotateBlock().OpenNorth() : openNorth == 1;
            // The second stage needs all four open sides; untested ones are read from the windmill
            // now.
            bool windmillOpenEast = openEast == -1 ? path[0].GetRotateBlock().OpenEast() : openEast == 1;
            bool windmillOpenSouth = openSouth == -1 ? path[0].GetRotateBlock().OpenSouth() : openSouth == 1;
            bool windmillOpenWest = openWest == -1 ? path[0].GetRotateBlock().OpenWest() : openWest == 1;
        
            //if directions left open on windmill are only north and east
            if (windmillOpenNorth && windmillOpenEast && !windmillOpenSouth && !windmillOpenWest)
            {
                // For a corner windmill open on exactly two adjacent sides, arriving from one open
                // side sends the walker out the other, if no block is there. For example, open
                // north and east, arriving from the north with nothing east, appends a dummy at x
                // + 1.
                if (previousBlock == PrefabHolder.GetBlockNorthOf(path[0]))
                {
                    //make sure no block to east
                    if (PrefabHolder.GetBlockEastOf(path[0]) == null)
                    {
                        path = AddDummyBlock(path, 1, 0);
                    }
                }
                else if (previousBlock == PrefabHolder.GetBlockEastOf(path[0]))
                {
                    //make sure no block to north
                    if (PrefabHolder.GetBlockNorthOf(path[0]) == null)
                    {
                        path = AddDummyBlock(path, 0, 1);
                    }        
                }
            }
            //north and west
            else if (windmillOpenNorth && !windmillOpenEast && !windmillOpenSouth && windmillOpenWest)
            {
                if (previousBlock == PrefabHolder.GetBlockNorthOf(path[0]))
                {
                    //make sure no block to west
                    if (PrefabHolder.GetBlockWestOf(path[0]) == null)
                    {
                        path = AddDummyBlock(path, -1, 0);
                    }
                }
                else if (previousBlock == PrefabHolder.GetBlockWestOf(path[0]))
                {
                    //make sure no block to north
                    if (PrefabHolder.GetBlockNorthOf(path[0]) == null)
                    {
                        path = AddDummyBlock(path, 0, 1);
                    }
                }
            }
            //east and south
            else if (!windmillOpenNorth && windmillOpenEast && windmillOpenSouth && !windmillOpenWest)
            {
                if (previousBlock == PrefabHolder.GetBlockSouthOf(path[0]))
                {
                    //make sure no block to east
                    if (PrefabHolder.GetBlockEastOf(path[0]) == null)
                    {
                        path = AddDummyBlock(path, 1, 0);
                    }
                }
                else if (previousBlock == PrefabHolder.GetBlockEastOf(path[0]))
                {
                    //make sure no block to south
                    if (PrefabHolder.GetBlockSouthOf(path[0]) == null)
                    {
                        path = AddDummyBlock(path, 0, -1);
                    }  
                }
            }
            //south and west
            else if (!windmillOpenNorth && !windmillOpenEast && windmillOpenSouth && windmillOpenWest)
            {
                if (previousBlock == PrefabHolder.GetBlockSouthOf(path[0]))
                {
                    //make sure no block to west
                    if (PrefabHolder.GetBlockWestOf(path[0]) == null)
                    {
                        path = AddDummyBlock(path, -1, 0);
                    }  
                }
                else if (previousBlock == PrefabHolder.GetBlockWestOf(path[0]))
                {
                    //make sure no block to south
                    if (PrefabHolder.GetBlockSouthOf(path[0]) == null)
                    {
                        path = AddDummyBlock(path, 0, -1);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Called every frame while the path has one block. Being more than 0.05 from the block centre
    /// triggers a return to it. Otherwise the idle plays once, because speedProgress is zeroed and
    /// the next frame skips that branch; the next walk then ramps up from zero.
    /// </summary>
    void HandleNowhereToGo()
    {
        TutorialManager.ShowPlacePromptAtOutlines();
        if (Vector2.Distance(new Vector2(transform.position.x, transform.position.z), 
            new Vector2(path[0].GetX(), path[0].GetZ())) > 0.05)
        {
            returningToRoot = true;
        }
        else if (speedProgress > 0f)
        {
            UseAppropriateIdle();
            speedProgress = 0f;
        }
    }
    
    /// <summary>
    /// East facing is the fallback branch, so it gets the back-right idle.
    /// </summary>
    void UseAppropriateIdle()
    {
        if (facingNorth)
        {
            anim.Play("idlebackleft");
        }
        else if (facingSouth)
        {
            anim.Play("idlefrontright");
        }
        else if (facingWest)
        {
            anim.Play("idlefrontleft");
        }
        else
        {
            anim.Play("idlebackright");
        }
    }
    
    /// <summary>
    /// Returns a new array; the input is not modified. The added Block sits at the last entry's
    /// coordinates plus (xDiff, zDiff).
    /// </summary>
    private Block[] AddDummyBlock(Block[] path, int xDiff, int zDiff)
    {
        Block[] newPath = new Block[path.Length + 1];
        
        for (int i = 0; i < path.Length; i++)
        {
            newPath[i] = path[i];
        }
        
        int[] previousCoords = path[path.Length - 1].GetCoordinates();
        
        newPath[path.Length] = new Block(null, previousCoords[0] + xDiff, previousCoords[1] + zDiff, true);
        
        return newPath;
    }
    
    /// <summary>
    /// A null path always loses; otherwise the longer one wins, and on equal length path2 is
    /// returned.
    /// </summary>
    private Block[] ChooseBetweenPaths(Block[] path1, Block[] path2)
    {
        if (path1 == null)
        {
            return path2;
        }
    
        if (path2 == null)
        {
            return path1;
        }
        
        Block[] newPath = path1.Length > path2.Length ? path1 : path2;
        return newPath;
    }
    
    /// <summary>
    /// Reached means at or past the target on the travel axis. The position then snaps exactly onto
    /// the target block, so float overshoot never builds up over steps.
    /// </summary>
    private void CheckProgress(int xDirection, int zDirection)
    {
        int[] nextPathCoords = path[1].GetCoordinates();
        
        bool shouldProgress = false;
        
        //snap to new axis and implement the change in path if passed the new block
        if (xDirection == 1)
        {
            if (transform.position.x >= nextPathCoords[0])
            {
                transform.position = new Vector3(nextPathCoords[0], transform.position.y, nextPathCoords[1]);
                shouldProgress = true;
            }
        }
        else if (xDirection == -1)
        {
            if (transform.position.x <= nextPathCoords[0])
            {
                transform.position = new Vector3(nextPathCoords[0], transform.position.y, nextPathCoords[1]);
                shouldProgress = true;
            }
        }
        else if (zDirection == 1)
        {
            if (transform.position.z >= nextPathCoords[1])
            {
                transform.position = new Vector3(nextPathCoords[0], transform.position.y, nextPathCoords[1]);
                shouldProgress = true;
            }
        }
        else if (zDirection == -1)
        {
            if (transform.position.z <= nextPathCoords[1])
            {
                transform.position = new Vector3(nextPathCoords[0], transform.position.y, nextPathCoords[1]);
                shouldProgress = true;
            }
        }
        
        if (shouldProgress)
        {
            // Each block reached adds one point.
            MenuControl.gameController.UpScore(1);
            PathfinderAI.previousBlock = path[0];
            
            //delete the first
            Block[] newPath = new Block[path.Length - 1];
            
            // Drops the block just left, so [A, B, C] becomes [B, C] and B becomes the new root.
            for (int i = 0; i < path.Length - 1; i++)
            {
                newPath[i] = path[i + 1];
            }
            
            path = newPath;
            
            rootBlock = path[0];
            RotateBlock rotateBlock = rootBlock.GetRotateBlock();
            //if on section with rotate block (this will be used when checking the end of the path following when back on the windmill or off to either side)
            if (rotateBlock != null)
            {

                rotateBlock.SteppedOn();
                // Landing on a windmill that ends the path tests for walking off its edge, which
                // may add a dummy step.
                if (path.Length == 1)
                {
                    CheckShouldWalkOffEdge();
                }
            }
            
            // If the path is still one block long, a new route is searched from the block just
            // reached.
            if (path.Length == 1)
            {
                RefreshPath();
            }
        }
    }
    
    /// <summary>
    /// Does nothing if any ending has already started. Otherwise it locks the UI, stops the camera,
    /// launches the body in a random direction with a random spin about Y, and ends the game.
    /// </summary>
    public void FlyAway()
    {
        if (burningUp || flyingAway  || addedTorque)
        {
            return;
        }
        
        SoundSystem.PlayCharacterNoise(-1);
        SoundSystem.PlayPlayerFly();
        
        enabled = false;
        flyingAway = true;
        addedTorque = true;
        flyingAwayScale = transform.localScale;
        // startDistance and flyingAwayScale are stored here, and this class does not read them
        // again.
        startDistance = Vector3.Distance(transform.position, mainCam.transform.position);
        rb.isKinematic = false;
        rb.freezeRotation = false;
        col.enabled = false;
        RaycastManager.lockUI = true;
        MenuControl.instance.DetachGameUI();
        CameraFollow.instance.enabled = false;
        // Spin about Y only, anywhere in ±800.
        rb.angularVelocity = new Vector3(0f, Random.Range(-flyAwayTorque, flyAwayTorque), 0f);
        
        Vector3 directionVector = Vector3.zero;
        // Directions are drawn from the upper half (y from 0 to 1) and redrawn until at least 50
        // degrees from straightToCameraVector.
        do
        {
            directionVector = Vector3.Normalize(new Vector3(Random.Range(-1f, 1f), Random.Range(0f, 1f), Random.Range(-1f, 1f)));
        } while (Vector3.Angle(directionVector, straightToCameraVector) < 50f);
        
        // The speed is always 10, since the direction is normalized.
        rb.velocity =  directionVector * flyAwaySpeed;
        transform.localEulerAngles = new Vector3(-10f, 0f, 0f);
        
        EndGame();
        // EndGame freezes rotation and turns the collider on for a fall; a throw undoes both.
        rb.freezeRotation = false;
        col.enabled = false;
    }
    
    /// <summary>
    /// Shares FlyAway's guard, so only one ending can start; the burn effect comes from the
    /// character component, not from physics.
    /// </summary>
    public void TouchedLava()
    {
        if (burningUp || flyingAway  || addedTorque)
        {
            return;
        }
        
        enabled = false;
        burningUp = true;
        character.BurnUp();
        RaycastManager.lockUI = true;
        MenuControl.instance.DetachGameUI();
        CameraFollow.instance.enabled = false;
        
        EndGame();
    }
    
    /// <summary>
    /// Moves one frame in a grid direction: 0 is +z (north, backleft), 1 is +x (east, backright), 2
    /// is -z (south, frontright) and 3 is -x (west, frontleft). It also ramps speedProgress and
    /// walkSpeed and sets the animator speed.
    /// </summary>
    void Walk(int direction)
    {
        //get current animation state
        AnimatorStateInfo animInfo = anim.GetCurrentAnimatorStateInfo(0);
        
        //accelerate progress if needed
        if (speedProgress < 1f)
        {
            // speedProgress can pass 1 by at most one frame's step, since it is tested before
            // adding.
            speedProgress += Time.deltaTime * acceleration;
        }
        if (walkSpeed < fullWalkSpeed)
        {
            // The ramp runs even while a speed change is active; NormalSpeed later discards that
            // growth by restoring the saved value.
            walkSpeed += Time.deltaTime * SPEED_ACCELERATION;
            // During a speed change the music follows the saved base speed, not the temporary one.
            // For example, a base speed of 0.9 gives (0.9 − 0.6) / 0.6 = 0.5.
            float pitchCalc = speedAltered ? normalWalkSpeed : walkSpeed;
            float diff = pitchCalc - startWalkSpeed;
            //adjust walk sound speed if needed
            SoundSystem.SetMusicSpeed(diff / SPEED_RANGE);
        }
        
        //walk in that direction based on the converted value, based on what the current walk direction is for corner turns
        //take account of the players speed
        float speed = walkSpeed * speedProgress;
        
        // The animator speed follows the same ramp as movement.
        anim.speed = animSpeed * speedProgress;
        switch (direction)
        {
            //move backleft
            case 0:
                //if not already playing back left animation, start it
                if (animInfo.fullPathHash != backLeftHash)
                {
                    //get the speed offset for the corners
                    float speedOffset = 1f;
                    
                    // Entering a new walk animation slows the turn: reversing keeps 0.25 of
                    // speedProgress and a side turn keeps 0.75. For example, 0.8 facing south then
                    // turning east becomes 0.6. The cut depends on the animator state, not the
                    // facing flags, so replaying the same direction after another animation also
                    // applies it.
                    if (facingSouth)
                    {
                        speedOffset = 0.25f;
                    }
                    else if (facingWest)
                    {
                        speedOffset = 0.75f;
                    }
                    else if (facingEast)
                    {
                        speedOffset = 0.75f;
                    }
                
                    facingNorth = true;
                    facingSouth = false;
                    facingWest = false;
                    facingEast = false;
                    anim.Play("backleft");
                    
                    // Speed and animator speed are recomputed so this frame already uses the
                    // reduced progress.
                    speedProgress *= speedOffset;
                    speed = walkSpeed * speedProgress;
                    anim.speed = animSpeed * speedProgress;
                }
                
                transform.localPosition += new Vector3(0f, 0f, Time.deltaTime * speed);
                break;
                
            //move backright
            case 1:
                //if not already playing back right animation, start it
                if (animInfo.fullPathHash != backRightHash)
                {
                    //get the speed offset for the corners
                    float speedOffset = 1f;
                    
                    if (facingNorth)
                    {
                        speedOffset = 0.75f;
                    }
                    else if (facingSouth)
                    {
                        speedOffset = 0.75f;
                    }
                    else if (facingWest)
                    {
                        speedOffset = 0.25f;
                    }
                
                    facingNorth = false;
                    facingSouth = false;
                    facingWest = false;
                    facingEast = true;
                    anim.Play("backright");
                    
                    speedProgress *= speedOffset;
                    speed = walkSpeed * speedProgress;
                    anim.speed = animSpeed * speedProgress;
                }
                
                transform.localPosition += new Vector3( Time.deltaTime * speed, 0f, 0f);
                break;
                
            //move frontright
            case 2:
                //if not already playing front right animation, start it
                if (animInfo.fullPathHash != frontRightHash)
                {
                    //get the speed offset for the corners
                    float speedOffset = 1f;
                    
                    if (facingNorth)
                    {
                        speedOffset = 0.25f;
                    }
                    else if (facingWest)
                    {
                        speedOffset = 0.75f;
                    }
                    else if (facingEast)
                    {
                        speedOffset = 0.75f;
                    }
                
                    facingNorth = false;
                    facingSouth = true;
                    facingWest = false;
                    facingEast = false;
                    anim.Play("frontright");
                    
                    speedProgress *= speedOffset;
                    speed = walkSpeed * speedProgress;
                    anim.speed = animSpeed * speedProgress;
                }
                
                transform.localPosition += new Vector3(0f, 0f, Time.deltaTime * -speed);
                break;
                
            //move frontleft
            case 3:
                if (animInfo.fullPathHash != frontLeftHash)
                {
                    //get the speed offset for the corners
                    float speedOffset = 1f;
                    
                    if (facingNorth)
                    {
                        speedOffset = 0.75f;
                    }
                    else if (facingSouth)
                    {
                        speedOffset = 0.75f;
                    }
                    else if (facingEast)
                    {
                        speedOffset = 0.25f;
                    }
                    
                    facingNorth = false;
                    facingSouth = false;
                    facingWest = true;
                    facingEast = false;
                    anim.Play("frontleft");
                    
                    speedProgress *= speedOffset;
                    speed = walkSpeed * speedProgress;
                    anim.speed = animSpeed * speedProgress;
                }
                
                transform.localPosition += new Vector3(Time.deltaTime * -speed, 0, 0);
                break;
        }
    }
    
    private string ArrayToString<T>(T[] array)
    {
        string arrayContents = "[";
        
        foreach (T value in array)
        {
            arrayContents += value + ", ";
        }
        
        // Trims the last ", " before closing, so [1, 2] gives "[1, 2]"; an empty array leaves only
        // "[", and the length passed to Substring becomes -1, which throws.
        return arrayContents.Substring(0, arrayContents.Length - 2) + "]";
    }
    
    public void RefreshPath()
    {
        // Once any ending has started, the path is left as it is.
        if (addedTorque || burningUp || flyingAway)
        {
            return;
        }
    
        Block [] oldPath = path;
    
        // Counts non-dummy blocks, stopping at two; with at most one real block the path is just
        // the root.
        int blocksActuallyCreated = 0;
        //check whether game should just return to the root
        foreach (Block block in PrefabHolder.blocksInWorld)
        {
            if (!block.IsDummy())
            {
                blocksActuallyCreated++;
                
                if (blocksActuallyCreated > 1)
                {
                    break;
                }
            }
        }
        
        if (blocksActuallyCreated <= 1)
        {
            path = new Block[1];
            path[0] = rootBlock;
        }
        else
        {
            // Searches from the root, keeping the walker from turning back toward previousBlock
            // unless nothing else is reachable.
            TreeNode root = new TreeNode(rootBlock);
            
            path = ExpandTree(root, null, PathfinderAI.previousBlock);
        }
        
        //detour back is used as a fail-safe mechanism
        bool detour = false;
        // A new route only sends the walker back to centre when the old and new paths both have a
        // next block, and that next block differs by reference and in both x and z.
        bool pathNotNull = path != null && path.Length > 1;
        //even when previously in the middle of walking back to the base, only return to the base if the previous path existed
    
        //old path contained all checks
        bool oldPathNotNull = oldPath != null;
        bool oldAndNew = oldPathNotNull && oldPath.Length > 1;
        bool oldAndNewPath2ndNotEqual = oldAndNew && pathNotNull && (oldPath[1] != path[1]);
        // For example, old next (3,4) and new next (2,5) differ in both and trigger a return; a
        // new next of (3,5) shares x and does not.
        bool oldAndNewPathGoalXNotEqual = oldAndNew && pathNotNull && (oldPath[1].GetCoordinates()[0] != path[1].GetCoordinates()[0]);
        bool oldAndNewPathGoalZNotEqual = oldAndNew && pathNotNull && (oldPath[1].GetCoordinates()[1] != path[1].GetCoordinates()[1]);
        
        //old and current path have different 2nd values, current path exists, old path exists, old and
        //new both contain 2 or more objects
        bool shouldDetour = detour || (pathNotNull && oldPathNotNull && oldAndNew &&
            oldAndNewPath2ndNotEqual && oldAndNewPathGoalXNotEqual && oldAndNewPathGoalZNotEqual);
        
        // Update then centres the character on path[0] before following the new path.
        if (shouldDetour)
        {
            returningToRoot = true;
        }
    }
    
    /// <summary>
    /// Depth-first search that returns the longest path from the root. In forward mode every leaf
    /// returns its own path and the longest child result wins. At the root the branch toward
    /// previousBlock is skipped first. Only if no other branch exists does it search again in
    /// backwards mode. There, only paths containing a special block count; if one is found,
    /// previousBlock is cleared and that path is used.
    /// </summary>
    private Block[] ExpandTree(TreeNode node, Block[] path, Block previousBlock = null, bool expandingBackwards = false)
    {
        Block nodeBlock = node.GetBlock();
        
        //the root ancestor ends up expanding the source
        Block[] backwardsPath = null;
    
        // Children are built from the windmill's current openings, and the backwards retry
        // rebuilds them.
        if (path != null)
        {
            ExpandNode(node, path[path.Length - 1]);
        }
        else
        {
            ExpandNode(node, previousBlock);
        }
        
        // Children whose block already lies on the path are dropped, so the search never loops.
        TreeNode[] adjacentNodes = GetAdjacentNodesWithoutLoops(path, node);
        
        //if it's at the root
        bool atRoot = path == null || path.Length == 0;
        //need to pass null path to children for root expansion
        int usedBackwardsIndex = GetBackwardsIndex(atRoot, adjacentNodes, previousBlock);
        
        
        // The path including this node is built before the children are searched, and each child
        // receives it.
        Block[] newPath = AppendPath(path, nodeBlock);
        
        bool checkedAllConnectedPathsWithoutValidPath = !AtLeastOneValidPath(adjacentNodes);
        
        // In backwards mode a dead end counts only if its own block is special.
        if (expandingBackwards && checkedAllConnectedPathsWithoutValidPath
            && BlockSpecial(nodeBlock))
        {
            backwardsPath = newPath;
        }
        //expand if possible
        if (!checkedAllConnectedPathsWithoutValidPath)
        {
            for (int k = 0; k < adjacentNodes.Length; k++)
            {
                // The skipped index is the one toward previousBlock, and it is only set at the
                // root in forward mode.
                if (k == usedBackwardsIndex)
                {
                    //follow it the other way later if necessary
                    continue;
                }
                
                TreeNode child = adjacentNodes[k];
                
                if (child != null)
                {
                    Block[] calculatedPath = ExpandTree(child, newPath, nodeBlock, expandingBackwards);
                    
                    // Backwards results without a special block anywhere are discarded.
                    if (expandingBackwards && !PathSpecial(calculatedPath))
                    {
                        calculatedPath = null;
                    }
                
                    // Child order is north, south, east, west, so a later child wins a tie in
                    // length.
                    backwardsPath = ChooseBetweenPaths(backwardsPath, calculatedPath);
                }
            }
        }
        //try expanding backwards if at the root and there's a previous block
        if (!expandingBackwards && (atRoot && (usedBackwardsIndex > -1) && backwardsPath == null))
        {
            // The backwards retry passes no previous block, so the index is -1 and every branch is
            // searched.
            Block[] backwardsAttempt = ExpandTree(node, null, null, true);
            
            if (backwardsAttempt != null)
            {
                // Clearing previousBlock stops the next forward search from skipping this branch
                // again.
                PathfinderAI.previousBlock = null;
                backwardsPath = backwardsAttempt;
            }
        }
        
        // With nothing better, the path ends at this node; at the root that is the single-block
        // dead end.
        if (!expandingBackwards && backwardsPath == null)
        {
            backwardsPath = newPath;
        }
    
        return backwardsPath;
    }
    
    private bool PathSpecial(Block[] path)
    {
        bool pathContainsSpecial = false;
        
        if (path != null)
        {
            for (int i = 0; i < path.Length; i++)
            {
                Block block = path[i];

                if (BlockSpecial(block))
                {
                    pathContainsSpecial = true;
                    break;
                }
            }
        }
        
        return pathContainsSpecial;
    }
    
    /// <summary>
    /// Special means the most recently placed block, or a block whose windmill was the most
    /// recently rotated.
    /// </summary>
    private bool BlockSpecial(Block block)
    {
        return block == Block.lastPlacedBlock || block.GetRotateBlock() == RotateBlock.lastRotatedRotateBlock;
    }
    
    /// <summary>
    /// Returns a copy with nodeBlock at the end; a null path gives a one-element array.
    /// </summary>
    private Block[] AppendPath(Block[] path, Block nodeBlock)
    {
        Block[] newPath;
        
        if (path != null)
        {
            //copy over current path
            newPath = new Block[path.Length + 1];
            for (int i = 0; i < path.Length; i++)
            {
                newPath[i] = path[i];
            }
            
            //add current block
            newPath[path.Length] = nodeBlock;
            
        }
        //if previously at the start, set path to the current node
        else
        {
            newPath = new Block[1];
            newPath[0] = nodeBlock;
        }
        
        return newPath;
    }
    
    private TreeNode[] GetAdjacentNodesWithoutLoops(Block[] path, TreeNode node)
    {
        // Fixed order north, south, east, west, which sets the tie-break order in ExpandTree.
        TreeNode[] adjacentNodes = new TreeNode[4];
        adjacentNodes[0] = node.GetNorthChild(); adjacentNodes[1] = node.GetSouthChild();
        adjacentNodes[2] = node.GetEastChild(); adjacentNodes[3] = node.GetWestChild();
        
        //remove branches that have already been contributed to the path
        if (path != null)
        {
            foreach (Block block in path)
            {
                // A match clears both the array entry and the node's child link.
                if (adjacentNodes[0] != null && adjacentNodes[0].GetBlock() == block)
                {
                    adjacentNodes[0] = null;
                    node.SetNorthChild(null);
                }
                else if (adjacentNodes[1] != null && adjacentNodes[1].GetBlock() == block)
                {
                    adjacentNodes[1] = null;
                    node.SetSouthChild(null);
                }
                else if (adjacentNodes[2] != null && adjacentNodes[2].GetBlock() == block)
                {
                    adjacentNodes[2] = null;
                    node.SetEastChild(null);
                }
                else if (adjacentNodes[3] != null && adjacentNodes[3].GetBlock() == block)
                {
                    adjacentNodes[3] = null;
                    node.SetWestChild(null);
                }
            }
        }
        
        return adjacentNodes;
    }
    
    /// <summary>
    /// Returns the index of the child whose block is previousBlock, only at the root; otherwise -1.
    /// </summary>
    private int GetBackwardsIndex(bool atRoot, TreeNode[] adjacentNodes, Block previousBlock)
    {
        int branchingOut = -1;
        //need to do it that way in case the preivousBlock changes halfway through the algorigthm
        if (atRoot)
        {
            for (int i = 0; i < adjacentNodes.Length; i++)
            {
                TreeNode nextPathNode = adjacentNodes[i];
                
                if (atRoot && nextPathNode != null && previousBlock == nextPathNode.GetBlock())
                {
                    branchingOut = i;
                    break;
                }
            }
        }
        
        return branchingOut;
    }
    
    private bool AtLeastOneValidPath(TreeNode[] adjacentNodes)
    {
        bool blockToTravelTo = false;
        foreach (TreeNode adjacentNode in adjacentNodes)
        {
            if (adjacentNode != null)
            {
                blockToTravelTo = true;
                break;
            }
        }
        
        return blockToTravelTo;
    }
    
    /// <summary>
    /// Blocks without a windmill get no children and are always leaves. A link forms only when both
    /// sides face each other; for example, a child goes north only if this windmill is open north
    /// and the block north of it is open south. The previousBlock argument is not read.
    /// </summary>
    private void ExpandNode(TreeNode node, Block previousBlock)
    {
        Block nodeBlock = node.GetBlock();
        RotateBlock rotateBlock = nodeBlock.GetRotateBlock();
        
        if (rotateBlock == null)
        {
            return;
        }
        
        bool blockOpenNorth = rotateBlock.OpenNorth();
        bool blockOpenSouth = rotateBlock.OpenSouth();
        bool blockOpenEast = rotateBlock.OpenEast();
        bool blockOpenWest = rotateBlock.OpenWest();
        
        if (blockOpenNorth)
        {
            Block northBlock = PrefabHolder.GetBlockNorthOf(nodeBlock);
            
            if (northBlock != null)
            {
                RotateBlock rotateNorthBlock = northBlock.GetRotateBlock();
                
                if (rotateNorthBlock.OpenSouth())
                {
                    node.SetNorthChild(new TreeNode(northBlock));
                }
            }
        }
        if (blockOpenWest)
        {
            Block westBlock = PrefabHolder.GetBlockWestOf(nodeBlock);
            
            if (westBlock != null)
            {
                RotateBlock rotateWestBlock = westBlock.GetRotateBlock();
                
                if (rotateWestBlock.OpenEast())
                {
                    node.SetWestChild(new TreeNode(westBlock));
                }
            }
        }
        if (blockOpenSouth)
        {
            Block southBlock = PrefabHolder.GetBlockSouthOf(nodeBlock);
            
            if (southBlock != null)
            {
                RotateBlock rotateSouthBlock = southBlock.GetRotateBlock();
                
                if (rotateSouthBlock.OpenNorth())
                {
                    node.SetSouthChild(new TreeNode(southBlock));
                }
            }
        }
        if (blockOpenEast)
        {
            Block eastBlock = PrefabHolder.GetBlockEastOf(nodeBlock);
            
            if (eastBlock != null)
            {
                RotateBlock rotateEastBlock = eastBlock.GetRotateBlock();
                
                if (rotateEastBlock.OpenWest())
                {
                    node.SetEastChild(new TreeNode(eastBlock));
                }
            }
        }
    }
}
