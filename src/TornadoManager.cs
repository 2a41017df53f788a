/*
 * Keeps a ring of tornadoes around the player once the score reaches 30, or at once on the test
 * track. NewStart schedules CheckDistances every two seconds, which destroys tornadoes that have
 * drifted too far and spawns new ones until minTornadoes exist. Stop cancels the checks, and Reset
 * also destroys every tracked tornado. RefreshPathfinder must be called whenever the player object
 * changes, since positions are read from the cached transform.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class TornadoManager : MonoBehaviour {
    static int minScoreBeforeSpawn = 30;
    public GameObject tornadoPrefab;
    ArrayList tornadoesInWorld;
    Transform player;

    static TornadoManager instance;
    public int renderInnerRange = 8;
    public int renderOuterRange = 14;
    public int minTornadoes = 5;

	void Awake() {
        instance = this;
    }

    void Start() {
        RefreshPathfinder();
        tornadoesInWorld = new ArrayList();
    }

    public static void RefreshPathfinder()
    {
        instance.player = PathfinderAI.instance.transform;
    }

    public static void Stop()
    {
        instance.CancelInvoke();
    }

    public static void Reset()
    {
        instance.ResetInstance();
    }

    void ResetInstance()
    {
        for (int i = 0; i < tornadoesInWorld.Count; i++)
        {
            ((Tornado)tornadoesInWorld[i]).DestroyTornado();
        }
        tornadoesInWorld.Clear();
        CancelInvoke();
    }

    public static void NewStart()
    {
        instance.NewStartInstance();
    }

    void NewStartInstance()
    {
        InvokeRepeating("CheckDistances", 0f, 2f);
    }

    void CheckDistances()
    {
        if (!Settings.usingTestTrack && GameControl.instance.GetScore() < minScoreBeforeSpawn)
        {
            return;
        }
        Vector2 playerPos = new Vector2(player.position.x, player.position.z);
        ArrayList removals = new ArrayList();
        for (int i = 0; i < tornadoesInWorld.Count; i++)
        {
            Tornado t = (Tornado)tornadoesInWorld[i];
            // A tornado destroyed elsewhere compares equal to null under Unity's object equality
            // and is skipped.
            if (t == null)
            {
                continue;
            }
            // The axes are tested separately, so the keep zone is a square of half-width
            // renderOuterRange (14) centred on the player, not a circle.
            bool xOutside = Mathf.Abs(playerPos.x - (t.gameObject.transform.position.x)) > renderOuterRange;
            bool zOutside = Mathf.Abs(playerPos.y - (t.gameObject.transform.position.z)) > renderOuterRange;
            if (xOutside || zOutside)
            {
                removals.Add(t);
            }
        }
        // Removal happens after the scan so the list is not changed while it is being indexed.
        foreach (Tornado i in removals)
        {
            i.DestroyTornado();
            tornadoesInWorld.Remove(i);
        }

        int toBeAdded = minTornadoes - tornadoesInWorld.Count;
        if (toBeAdded > 0)
        {
            for (int i = 0; i < toBeAdded; i++)
            {
                AddTornado();
            }
        }
    }

    void AddTornado()
    {
        int playerX = (int)Mathf.Round(player.position.x);
        int playerZ = (int)Mathf.Round(player.position.z);
        for (int attempts = 0; attempts < 50; attempts++)
        {
            //Try to get an open part of the world, else we'll have some really weird spawns    
            int x = UnityEngine.Random.Range(playerX - renderOuterRange, playerX + renderOuterRange);
            int z = UnityEngine.Random.Range(playerZ - renderOuterRange, playerZ + renderOuterRange);//Get pos relative to the player            
            Vector2 posComp = new Vector2(Mathf.Abs(x - playerX), Mathf.Abs(z - playerZ));
            //Find a place that's OUTSIDE the closer of our render distances    
            if (posComp.magnitude < renderInnerRange)
            {
                continue;
            }
            GameObject go = GameObject.Instantiate(tornadoPrefab);
            go.transform.position = new Vector3(x, 1, z);
            Tornado newTornado = go.GetComponent<Tornado>();
            tornadoesInWorld.Add(newTornado);
            break;
        }
    }
}
