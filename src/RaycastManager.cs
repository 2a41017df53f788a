/*
 * Turns the first touch into raycasts that let the player drag a block out of a holder onto an
 * outline spot, tap an outline to place a block there, or tap a placed block to rotate it. Each
 * action is refused when the spot is too close to the pathfinder on the X/Z plane, and the path is
 * refreshed after a placement. A drag spans several frames: touch-down fills the held-block
 * fields, moves update the block's position, and touch-up or a UI lock hands it to
 * CancelHoldingBlock, which restores and clears those fields.
 */
using UnityEngine;

public class RaycastManager : MonoBehaviour
{
    public Collider prefabHolderCollider;
    public PrefabHolder prefabHolder;
    public LayerMask layerMask;

    /// <summary>
    /// Static, so one flag covers every manager; while it is true, Update drops any drag and
    /// ignores touches.
    /// </summary>
    public static bool lockUI = false;
    private PathfinderAI pathfinderAI;
    private bool holdingBlock = false;
    private Transform prefabParent;
    private Transform blockHeld;
    private BoxCollider blockHeldCol;
    private Vector3 holderBlockScale;

    /// <summary>
    /// Set in Awake, so the last manager to wake is the one the static RefreshPathfinder updates.
    /// </summary>
    private static RaycastManager instance;

    private void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        RefreshPathfinder();
    }

    // Update is called once per frame
    void Update()
    {
        // While locked, any block being dragged goes back to its holder, which can be touched
        // again, and no touch is processed this frame.
        if (lockUI)
        {
            if (holdingBlock == true)
            {
                CancelHoldingBlock();
                prefabHolderCollider.enabled = true;
            }
            return;
        }

        bool anyTouch = false;
        bool touchDown = false;
        bool touchUp = false;

        anyTouch = Input.touchCount > 0;
        if (anyTouch)
        {
            Touch touch = Input.GetTouch(0);

            touchDown = touch.phase == TouchPhase.Began;
            touchUp = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
        }

        if (anyTouch || touchUp)
        {
            // The ray starts at this screen point converted to world space and runs along the
            // camera's forward axis.
            Vector3 spaceToCheck = Input.mousePosition;
            Vector3 worldPosition = Camera.main.ScreenToWorldPoint(spaceToCheck);

            HandleTouch(worldPosition, touchDown, touchUp);
        }
    }

    /// <summary>
    /// Copies the current PathfinderAI.instance into the cached field used for RefreshPath; needs
    /// Awake to have set instance first.
    /// </summary>
    public static void RefreshPathfinder()
    {
        instance.pathfinderAI = PathfinderAI.instance;
    }

    void HandleTouch(Vector3 worldPosition, bool touchDown, bool touchUp)
    {
        // Begin picks up or rotates or places, End drops, and any other phase only moves the
        // dragged block.
        if (touchDown == true)
        {
            RaycastHit hit;
            if (Physics.Raycast(worldPosition, Camera.main.transform.forward, out hit, 200f, layerMask))
            {
                // if it hits a block
                if (hit.collider.gameObject.tag == "Block")
                {
                    // if it's a prefab block
                    if (hit.collider.gameObject.GetComponentInParent<PrefabHolder>() != null)
                    {
                        // The dragged object comes from the holder, not from the hit collider; its
                        // parent and scale are saved so CancelHoldingBlock can put it back.
                        blockHeld = prefabHolder.GetBlockHeldObject().transform;
                        prefabParent = blockHeld.parent;
                        holderBlockScale = blockHeld.localScale;


                        blockHeld.parent = null;
                        blockHeld.localScale = Vector3.one;
                        blockHeld.eulerAngles = Vector3.zero;
                        // Keeps the block 2 units in front of the touch point along the camera's
                        // view.
                        blockHeld.position = worldPosition + Camera.main.transform.forward * 2f;
                        blockHeldCol = blockHeld.gameObject.GetComponent<BoxCollider>();
                        // With the block's and holder's colliders off, the release raycast passes
                        // through them to the outline underneath.
                        blockHeldCol.enabled = false;
                        prefabHolderCollider.enabled = false;
                        holdingBlock = true;
                    }
                    // if it's an already placed block
                    else
                    {
                        RotateBlock rb = hit.collider.gameObject.GetComponent<RotateBlock>();
                        if (rb.canRotate == true)
                        {
                            // Only X and Z count; for example, a block at (2, 3) with the
                            // pathfinder at (2, 3.6) is 0.6 apart, under 0.75, so it does not
                            // rotate.
                            if (Vector2.Distance(new Vector2(rb.transform.position.x, rb.gameObject.transform.position.z), 
                                new Vector2(pathfinderAI.gameObject.transform.position.x, pathfinderAI.gameObject.transform.position.z)) > 0.75)
                            {
                                rb.Rotate();
                            }
                        }
                    }
                }
                else if (hit.collider.gameObject.tag == "Outline")
                {
                    Vector2 blockSpot = new Vector2(hit.collider.gameObject.transform.position.x, hit.collider.gameObject.transform.position.z);
                    Vector2 pathfinderPos = new Vector2(PathfinderAI.instance.transform.position.x, PathfinderAI.instance.transform.position.z);
                    // A tap places a block only more than 0.5 from the pathfinder, then the path
                    // is rebuilt around it.
                    if (Vector2.Distance(blockSpot, pathfinderPos) > 0.5)
                    {
                        hit.collider.gameObject.SetActive(false);
                        prefabHolder.PlaceBlock(hit.collider.gameObject.transform.position);
                        pathfinderAI.RefreshPath();
                    }
                }
            }
        }
        else if (touchUp == true)
        {
            if (holdingBlock == true)
            {
                RaycastHit hit;
                // Release uses a shorter range (100) than pickup (200).
                if (Physics.Raycast(worldPosition, Camera.main.transform.forward, out hit, 100f, layerMask))
                {
                    bool refreshPath = false;

                    // if it hits outline of where it can be placed
                    if (hit.collider.gameObject.tag == "Outline")
                    {
                        // if they aren't trying to place it ontop of the pathfinder
                        Vector2 blockSpot = new Vector2(hit.collider.gameObject.transform.position.x, hit.collider.gameObject.transform.position.z);
                        Vector2 pathfinderPos = new Vector2(PathfinderAI.instance.transform.position.x, PathfinderAI.instance.transform.position.z);
                        // A drop within 0.5 of the pathfinder just returns the block to the
                        // holder.
                        if (Vector2.Distance(pathfinderPos, blockSpot) < 0.5f)
                        {
                            CancelHoldingBlock();
                        }
                        else
                        {
                            refreshPath = true;
                            hit.collider.gameObject.SetActive(false);
                            // The held block goes back to the holder before PlaceBlock runs at the
                            // outline's position, which can still be read after the outline is
                            // deactivated.
                            CancelHoldingBlock();
                            prefabHolder.PlaceBlock(hit.collider.gameObject.transform.position);
                        }
                    }
                    else
                    {
                        CancelHoldingBlock();
                    }

                    if (refreshPath)
                    {
                        pathfinderAI.RefreshPath();
                    }
                }
                else
                {
                    CancelHoldingBlock();
                }
                // Every release path ends here, so the holder can be touched again.
                prefabHolderCollider.enabled = true;
            }
        }
        else
        {
            if (holdingBlock == true)
            {
                blockHeld.position = worldPosition + Camera.main.transform.forward * 2f;
            }
        }
    }

    /// <summary>
    /// Needs blockHeld and blockHeldCol set, so it is only called while holdingBlock is true; it
    /// restores the saved parent and scale, zeroes local position and rotation, and re-enables the
    /// collider.
    /// </summary>
    void CancelHoldingBlock()
    {
        blockHeld.parent = prefabParent;
        blockHeld.localPosition = Vector3.zero;
        blockHeld.localEulerAngles = Vector3.zero;
        blockHeld.localScale = holderBlockScale;
        
        prefabParent = null;
        blockHeld = null;
        holdingBlock = false;
        blockHeldCol.enabled = true;
        blockHeldCol = null;
    }
}
