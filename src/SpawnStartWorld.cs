/*
 * Builds a square of tiles around the start tile and later drops it. Spawn reads the start tile's
 * mesh angle to pick one of four layouts, fills radius 1 to 4 with 8 tiles per unit of radius (80
 * in all), and stores them as three groups per radius: the four on the axes, the edge tiles
 * between, then the four corners. NewStart sends the butterflies off, drops the twelve groups
 * innermost first at 0.15-second spacing, and starts the camera zoom a second later. Awake must
 * run first, since both static methods go through instance and butterflies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class SpawnStartWorld : MonoBehaviour
{
    public GameObject butterflyPrefab;
    public int butterflyCount = 3;
    public MultiMultiMultiDimensionalInts[] setups;

    /// <summary>
    /// Quarter-turn Y rotations indexed 0 to 3, built on the first Spawn.
    /// </summary>
    private static Quaternion[] rotations;
    private static SpawnStartWorld instance;
    private static Transform startBlockTransform;
    private static RotateBlock startRotateBlock;
    private static Butterfly[] butterflies;
    private static bool loadedFirst = false;
    /// <summary>
    /// Lists of tiles in falling order, three per radius; FallRow empties them in turn.
    /// </summary>
    private static ArrayList blocksArrays = new ArrayList();
    private static int blockRadius = 4;
    private static int fallingIndex = 0;

    void Awake()
    {
        instance = this;
        // Sized once here; Spawn fills it and NewStart sends each one away, so Spawn must run
        // before NewStart.
        butterflies = new Butterfly[butterflyCount];
    }

    public static void NewStart()
    {
        foreach (Butterfly butterfly in butterflies)
        {
            butterfly.FlyAway();
        }
        fallingIndex = 0;
        instance.FallRow();
        instance.Invoke("ZoomOut", 1f);
    }
    void ZoomOut()
    {
        CameraZoom.StartZoom();
    }

    /// <summary>
    /// Drops one group, each tile after its own random 0 to 0.2 second delay, and schedules the
    /// next group 0.15 seconds later; twelve groups take about 1.65 seconds to start, then the
    /// outer list is cleared.
    /// </summary>
    void FallRow()
    {
        if (fallingIndex < blocksArrays.Count)
        {
            ArrayList fallingBlocks = (ArrayList)blocksArrays[fallingIndex];
            foreach (RotateBlock rb in fallingBlocks)
            {
                StartCoroutine(FallBlock(rb, UnityEngine.Random.Range(0f, 0.2f)));
            }
            fallingBlocks.Clear();
            fallingIndex++;
            if (fallingIndex < blocksArrays.Count)
            {
                Invoke("FallRow", 0.15f);
            }
            else
            {
                blocksArrays.Clear();
            }
        }

    }

    IEnumerator FallBlock(RotateBlock rb, float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        // The tile may have been destroyed during the wait; Unity's null comparison catches that.
        if (rb != null && rb.gameObject != null)
        {
            // Unparented so it no longer follows the start tile, and dropped without touching play
            // bookkeeping.
            rb.transform.SetParent(null);
            rb.Fall(false, false);
        }
    }


    public static void Spawn()
    {
        for (int i = 0; i < instance.butterflyCount; i++)
        {
            // A repeated Spawn replaces the butterflies from the earlier call.
            if (butterflies[i] != null)
            {
                Destroy(butterflies[i].gameObject);
            }
            butterflies[i] = Instantiate(instance.butterflyPrefab).GetComponent<Butterfly>();
            butterflies[i].transform.position = new Vector3(UnityEngine.Random.Range(-2.5f, 2.5f), 1f,
                                                            UnityEngine.Random.Range(-2.5f, 2.5f));
            butterflies[i].transform.eulerAngles = new Vector3(butterflies[i].transform.eulerAngles.x,
                                                               UnityEngine.Random.Range(-90, 180),
                                                               butterflies[i].transform.eulerAngles.z);
        }
        startBlockTransform = PrefabHolder.GetStartBlock().GetGameObject().transform;
        startRotateBlock = startBlockTransform.gameObject.GetComponent<RotateBlock>();
        // The start tile's mesh angle (0/90/180/270) picks which of the four stored layouts is
        // used; an angle just below 360 rounds to 360, which is 0.
        int rawRotation = Mathf.RoundToInt(PrefabHolder.GetStartBlock().GetGameObject().GetComponentInChildren<MeshRenderer>().transform.localEulerAngles.y) % 360;
        MultiMultiDimensionalInts[] logWideSetup = instance.setups[rawRotation / 90].multiMultiIntsArray;
        // A later call destroys the previous square at once before building anew; only the first
        // call builds the rotation table.
        if (loadedFirst)
        {
            foreach (ArrayList rbList in blocksArrays)
            {
                foreach (RotateBlock rb in rbList)
                {
                    rb.Fall(true, false);
                }
            }
            blocksArrays.Clear();
        }
        else
        {
            rotations = new Quaternion[4];
            for (int i = 0; i < 4; i++)
            {
                rotations[i] = Quaternion.Euler(0, i * 90, 0);
            }
            loadedFirst = true;
        }
        GameObject[] sourceBlocks = PrefabHolder.instance.prefabs;

        for (int i = 1; i <= blockRadius; i++)
        {
            // Each entry is a prefab index then a rotation index; radius i needs 8i entries, e.g.
            // radius 2 uses 0-3 for the axes, 4-11 for the edges and 12-15 for the corners.
            MultiDimensionalInts[] radiusSetup = logWideSetup[i - 1].multiIntsArray;
            ArrayList rbList = new ArrayList();
            rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[0].intArray[0]],
                                                    new Vector3(0, 0, -i), rotations[radiusSetup[0].intArray[1]]));
                                                             
            rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[1].intArray[0]],
                                                                new Vector3(0, 0, i), rotations[radiusSetup[1].intArray[1]]));
            rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[2].intArray[0]],
                                                                new Vector3(-i, 0, 0), rotations[radiusSetup[2].intArray[1]]));
            rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[3].intArray[0]],
                                                                new Vector3(i, 0, 0), rotations[radiusSetup[3].intArray[1]]));
            blocksArrays.Add(rbList);
            rbList = new ArrayList();
            // temp walks the edge entries, starting right after the four axis entries.
            int temp = 4;
            if (i > 1)
            {
                // For each offset j below i, eight edge tiles are placed, two beside each axis
                // tile.
                for (int j = 1; j < i; j++)
                {
                    rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[temp].intArray[0]],
                                                                new Vector3(-j, 0, -i), rotations[radiusSetup[temp].intArray[1]]));
                    temp++;
                    rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[temp].intArray[0]],
                                                                new Vector3(-i, 0, -j), rotations[radiusSetup[temp].intArray[1]]));
                    temp++;
                    rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[temp].intArray[0]],
                                                                new Vector3(-i, 0, j), rotations[radiusSetup[temp].intArray[1]]));
                    temp++;
                    rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[temp].intArray[0]],
                                                                new Vector3(-j, 0, i), rotations[radiusSetup[temp].intArray[1]]));
                    temp++;
                    rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[temp].intArray[0]],
                                                                new Vector3(j, 0, i), rotations[radiusSetup[temp].intArray[1]]));
                    temp++;
                    rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[temp].intArray[0]],
                                                                new Vector3(i, 0, j), rotations[radiusSetup[temp].intArray[1]]));
                    temp++;
                    rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[temp].intArray[0]],
                                                                new Vector3(i, 0, -j), rotations[radiusSetup[temp].intArray[1]]));
                    temp++;
                    rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[temp].intArray[0]],
                                                                new Vector3(j, 0, -i), rotations[radiusSetup[temp].intArray[1]]));
                    temp++;
                }
            }
            blocksArrays.Add(rbList);
            rbList = new ArrayList();
            // Corners always come from the last four entries.
            rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[radiusSetup.Length-4].intArray[0]],
                                            new Vector3(-i, 0, -i), rotations[radiusSetup[radiusSetup.Length - 4].intArray[1]]));
            rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[radiusSetup.Length - 3].intArray[0]],
                                            new Vector3(-i, 0, i), rotations[radiusSetup[radiusSetup.Length - 3].intArray[1]]));
            rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[radiusSetup.Length-2].intArray[0]],
                                            new Vector3(i, 0, i), rotations[radiusSetup[radiusSetup.Length - 2].intArray[1]]));
            rbList.Add(SpawnSetBlock(sourceBlocks[radiusSetup[radiusSetup.Length-1].intArray[0]],
                                            new Vector3(i, 0, -i), rotations[radiusSetup[radiusSetup.Length - 1].intArray[1]]));
            blocksArrays.Add(rbList);
        }
    }

    private static RotateBlock SpawnRandomBlock(GameObject[] sourceBlocks, Vector3 position)
    {
        GameObject sourceBlock = sourceBlocks[UnityEngine.Random.Range(0, sourceBlocks.Length)];
        // Random prefab and random quarter turn, placed like SpawnSetBlock.
        return SpawnSetBlock(sourceBlock, position, rotations[UnityEngine.Random.Range(0, 4)]);
    }

    private static RotateBlock SpawnSetBlock(GameObject sourceBlock, Vector3 position, Quaternion rotation)
    {
        // Uses a world position and rotation, with the start tile as parent.
        GameObject newBlock = Instantiate(sourceBlock, position, rotation, startBlockTransform);
        RotateBlock rb = newBlock.GetComponent<RotateBlock>();
        SpawnEnvironment[] spawners = newBlock.GetComponentsInChildren<SpawnEnvironment>();
        // Each decoration spawner rolls now, and the tile gets the spawned children so it can keep
        // them upright.
        foreach (SpawnEnvironment spawner in spawners)
        {
            spawner.Spawn();
            rb.SetEnvironment(spawners);
        }
        return rb;
    }
}
/// <summary>
/// Serializable so layouts can be edited in the Inspector; in SpawnStartWorld each holds a prefab
/// index then a rotation index.
/// </summary>
[System.Serializable]
public class MultiDimensionalInts
{
    public int[] intArray;
}

/// <summary>
/// All entries for one radius.
/// </summary>
[System.Serializable]
public class MultiMultiDimensionalInts
{
    public MultiDimensionalInts[] multiIntsArray;
}

/// <summary>
/// One full layout, one entry list per radius from 1 to 4; setups needs four, indexed by the start
/// tile's angle / 90.
/// </summary>
[System.Serializable]
public class MultiMultiMultiDimensionalInts
{
    public MultiMultiDimensionalInts[] multiMultiIntsArray;
}
