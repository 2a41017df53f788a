/*
 * Keeps a minimum number of obstacles scattered around the player during a run. NewStart schedules
 * CheckDistances, which destroys obstacles beyond the outer square and calls AddObstacle to top
 * the count back up. AddObstacle picks a prefab by normalised weight, samples spots outside an
 * inner circle, and rejects spots near other obstacles or over occupied cells before instantiating
 * one. Static entry points forward to one instance, and RefreshTheme must fill the prefab array
 * before any spawn.
 */
using UnityEngine;
using System.Collections;

public class ObstacleManager : MonoBehaviour
{
    private GameObject[] obstacles;
    private ArrayList obstaclesInWorld;
    
    private Transform player;
    /// <summary>
    /// Set in Awake, and every static method goes through it, so the last manager to wake handles
    /// all calls.
    /// </summary>
    private static ObstacleManager instance;

    [Range(0,1)] //Unity code for forcing number between 0 and 1
    public float[] obstacleSpawnWeights; //larger number = higher chance Obstacle will appear
    /// <summary>
    /// Weights normalised in Start to sum to 1, used as roulette-wheel slices by AddObstacle.
    /// </summary>
    private float[] obstacleSpawnRates;

    public int pointsTillSpawn = 25;
    public int renderInnerRange = 8; // don't spawn obstacles inside of the player's range; they have to spawn outside of inner range
    public int renderOuterRange = 14; // the outer range for obstacle generation
    public int minObstacles = 5; // total amount of obstacles maintaned by this script
    private static int MIN_GAP = 6; // minimum distance between any two obstacles

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        // Example: weights 0.2 and 0.6 give a total of 0.8 and rates 0.25 and 0.75. All-zero
        // weights make every rate NaN, so no slice matches and AddObstacle falls back to index 0.
        float total = 0;
        foreach (float weight in obstacleSpawnWeights)
        {
            total += weight;
        }
        
        obstacleSpawnRates = new float[obstacleSpawnWeights.Length];

        for (int i = 0; i < obstacleSpawnRates.Length; i++)
        {
            obstacleSpawnRates[i] = obstacleSpawnWeights[i] / total;
        }

        RefreshPathfinder();

        obstaclesInWorld = new ArrayList();
    }

    public static void RefreshTheme()
    {
        // AddObstacle indexes this array with the weighted choice, so it needs at least as many
        // prefabs as there are spawn weights.
        instance.obstacles = ThemeManager.instance.obstaclesGroups[ThemeManager.ThemeIndex].objArray;
    }

    public static void RefreshPathfinder()
    {
        instance.player = PathfinderAI.instance.transform; // pathfinder's player is kept consistent
    }

    public static void Stop()
    {
        instance.CancelInvoke();
    }

    public static void Reset()
    {
        instance.ResetInstance();
    }

    private void ResetInstance()
    {
        // Each DestroyObstacle removes that obstacle's blocks and destroys its object, and the
        // list is cleared only after the loop so the index walk sees every entry.
        for (int i = 0; i < obstaclesInWorld.Count; i++)
        {
            ((Obstacle)obstaclesInWorld[i]).DestroyObstacle();
        }

        obstaclesInWorld.Clear();
    }

    public static void NewStart()
    {
        instance.NewStartInstance();
    }

    private void NewStartInstance()
    {
        InvokeRepeating("CheckDistances", 0, 2);
    }

    private void CheckDistances()
    {
        // The test track skips this score gate; otherwise nothing spawns or despawns until the
        // score reaches pointsTillSpawn.
        if (!Settings.usingTestTrack && MenuControl.gameController.GetScore() < pointsTillSpawn)
        {
            return;
        }
        
        Vector2 playerCoords = new Vector2(player.position.x, player.position.z);
        ArrayList obstaclesToDelete = new ArrayList();

        // Check for obstacles outside of the outer range
        for (int i = 0; i < obstaclesInWorld.Count; i++)
        {
            Obstacle obstacle = (Obstacle)obstaclesInWorld[i];
            // Unity's == also reports destroyed components as null, so entries whose objects are
            // gone are skipped.
            if (obstacle == null)
            {
                continue;
            }
            
            // A per-axis test, so the kept area is a square of half-side renderOuterRange around
            // the player.
            bool widthTest = Mathf.Abs(playerCoords.x - obstacle.gameObject.transform.position.x) > renderOuterRange;
            bool depthTest = Mathf.Abs(playerCoords.y - obstacle.gameObject.transform.position.z) > renderOuterRange;
           
            if (widthTest || depthTest)
            {
                obstaclesToDelete.Add(obstacle);
            }
        }

        // Removal waits until after the scan so the index loop above is not shifted while it runs.
        foreach (Obstacle badObstacle in obstaclesToDelete)
        {
            badObstacle.DestroyObstacle();
            obstaclesInWorld.Remove(badObstacle);
        }

        // Check for not enough ones
        int obstaclesNeeded = minObstacles - obstaclesInWorld.Count;
        // Example: minObstacles 5 with 3 left gives two attempts; the first failed attempt ends
        // this check, leaving the rest to the next call two seconds later.
        if (obstaclesNeeded > 0)
        {
            for (int i = 0; i < obstaclesNeeded; i++)
            {
                if (AddObstacle() == null)
                {
                    return; // all of the tries were unsuccessful, break the cycle
                }
            }
        }
    }

    private Obstacle AddObstacle()
    {
        // Roulette selection: with rates 0.25 and 0.75 and a draw of 0.6, the first slice fails,
        // 0.6-0.25=0.35 fits the second, so index is 1.
        float randomValue = Random.Range(0f, 1f); //decimal range between a specified decimal range
        
        int index = 0; //Which Obstacle in our array to spawn

        for (int i = 0; i < obstacleSpawnRates.Length; i++)
        {
            float rate = obstacleSpawnRates[i];
            
            if (randomValue <= rate)
            {
                index = i;
                break;
            }
            
            randomValue -= rate;
        }
        
        GameObject newObstacle = obstacles[index];
        Obstacle obstacleComponent = newObstacle.GetComponent<Obstacle>();

        int width = obstacleComponent.width;
        bool widthEven = obstacleComponent.width % 2 == 0;
        int depth = obstacleComponent.depth;
        bool depthEven = obstacleComponent.depth % 2 == 0;

        int xOrigin = (int)Mathf.Round(player.position.x);
        int zOrigin = (int)Mathf.Round(player.position.z);

        for (int i = 0; i < 50; i++)
        {
            // Integer Random.Range excludes its maximum, so with range 14 testX spans xOrigin-14
            // to xOrigin+13.
            int testX = Random.Range(xOrigin - renderOuterRange, xOrigin + renderOuterRange);
            int testZ = Random.Range(zOrigin - renderOuterRange, zOrigin + renderOuterRange);
            
            // make sure spawn coordinates aren't inside inner range
            if (new Vector2(Mathf.Abs(testX - xOrigin), Mathf.Abs(testZ - zOrigin)).magnitude < renderInnerRange)
            {
                // Spots whose Euclidean distance from the player is under renderInnerRange are
                // dropped, leaving a ring between that circle and the sampling square.
                continue;
            }
            
            // make sure obstacle doesn't spawn too close to others
            bool tooClose = false;
            Vector3 testPosition = new Vector3(testX, 0, testZ);
            // The gap counts only widths, not depths: a width-3 neighbour 8 units away and a
            // width-1 candidate give 8-1-0=7, which passes MIN_GAP 6.
            foreach (Obstacle otherObstacle in obstaclesInWorld)
            {
                // Integer division, so a width of 1 takes off nothing and a width of 3 takes off 1.
                if (Vector3.Distance(otherObstacle.gameObject.transform.position, testPosition) - otherObstacle.width/2 - obstacleComponent.width/2 < MIN_GAP)
                {
                    tooClose = true;
                    break;
                }
            }

            if (tooClose)
            {
                continue;
            }
            
            print("testPosition: " + testPosition);

            if (FitsInPosition(width, widthEven, depth, depthEven, testX, testZ))
            {
                // Even sizes move the centre half a cell so that Setup's Ceil picks the cells
                // FitsInPosition checked: width 2 at testX 5 spawns at 5.5 and occupies x 5 and 6.
                float spawnX = testX;
                float spawnZ = testZ;
            
                if (widthEven)
                {
                    spawnX += .5f;
                }
                
                if (depthEven)
                {
                    spawnZ += .5f;
                }

                GameObject newObstacleGameObject = Instantiate(newObstacle);
                newObstacleGameObject.transform.position = new Vector3(spawnX, 0, spawnZ);
                Obstacle newObstacleComponent = newObstacleGameObject.GetComponent<Obstacle>();
                newObstacleComponent.Setup(spawnX, spawnZ);
                obstaclesInWorld.Add(newObstacleComponent);
                
                return newObstacleComponent;
            }
        }
        
        // all attempts failed
        return null;
    }

    /// <summary>
    /// Builds every cell of the footprint centred on xOrigin and zOrigin, then returns false at the
    /// first cell holding a block or pickup.
    /// </summary>
    private bool FitsInPosition(int width, bool widthEven, int depth, bool depthEven, int xOrigin, int zOrigin)
    {
        ArrayList coordinates = new ArrayList();
        
        int xStart;
        if (widthEven)
        {
            // Even width 4 at x 5 starts at 5-(2-1)=4 and covers 4 to 7, the same cells Setup
            // picks for centre 5.5.
            xStart = xOrigin - ((width/2) - 1);
        }
        else
        {
            xStart = xOrigin - (width - 1)/2;
        }
        
        int zStart;
        if (depthEven)
        {
            zStart = zOrigin - ((depth/2) - 1);
        }
        else
        {
            zStart = zOrigin - (depth - 1)/2;
        }
        
        for (int x = xStart; x < xStart + width; x++)
        {
            for (int z = zStart; z < zStart + depth; z++)
            {
                coordinates.Add(new int[]{x,z});
            }   
        }
            
        foreach (int[] coords in coordinates)
        {
            Block blockInCoordinates = PrefabHolder.GetBlockInCoordinates(coords);
            if (blockInCoordinates != null)
            {
                return false;
            }

            Pickup pickupInCoordinates = PickupManager.GetPickupInCoordinates(coords);
            if (pickupInCoordinates != null)
            {
                return false;
            }
        }

        return true;
    }
}
