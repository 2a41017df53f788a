/*
 * A volcano checks every 3 seconds whether the PathfinderAI instance is within 6 units; once it
 * is, it waits 3 seconds, enables its Animator and sets the "spit" trigger every 3 seconds until
 * the AI moves out of range, then disables the Animator and goes back to checking. Spit is public
 * and is not called from this class; it launches a lava glob at a random non-dummy block within 3
 * units, or at a made-up dummy block when none is in reach or the chosen one already has active
 * lava.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Volcano : MonoBehaviour
{
    public GameObject lavaGlobPrefab;
    private float activeRadius = 6;
    private float reach = 3;
    private float recheckTime = 3;
    private float lavaInterval = 3;
    /// <summary>
    /// Static, so every volcano's Awake overwrites it and all volcanoes play whichever source was
    /// created last.
    /// </summary>
    private static AudioSource lavaSpurtSource;
    private Animator anim;

    void Awake() {
        anim = GetComponent<Animator>();

        lavaSpurtSource = SoundSystem.AddAudio(SoundSystem.instance.lavaSpurtClip,
                gameObject,
                SoundSystem.instance.lavaSpurtVolume,
                SoundSystem.instance.lavaSpurtPitch,
                false,
                false,
                false,
                5);
    }

    // Start is called before the first frame update
    void Start()
    {
        Invoke("CheckDistance", recheckTime);
    }

    void CheckDistance() {
        if (Vector3.Distance(transform.position, PathfinderAI.instance.transform.position) < activeRadius) {
            // The delay before the first spit equals the spit interval, 3 seconds.
            Invoke("StartSpitting", lavaInterval);
        }
        else {
            Invoke("CheckDistance", recheckTime);
        }
    }

    private void StartSpitting() {
        anim.enabled = true;
        TrySpit();
    }

    public void Spit() {
        ArrayList blocksInRange = new ArrayList();
        foreach (Block block in PrefabHolder.blocksInWorld) {
            // Only blocks closer than reach are candidates; dummy blocks are skipped.
            if (!block.IsDummy() && block.Vector3Distance(transform.position) < reach) {
                blocksInRange.Add(block);
            }
        }

        int index = -1;
        if (blocksInRange.Count > 0) {
            index = UnityEngine.Random.Range(0, blocksInRange.Count);
        }

        Block target;
        // index stays -1 when no block is in range, which sends control to the random fallback
        // target.
        if (index < 0 || ((Block)blocksInRange[index]).GetBlockLava().LavaActive()) {
            // The square-sampled direction is normalized and scaled by 2 to 3 units; for a volcano
            // at x 10, z 5 with direction (0, 1) and distance 2, the point is (10, 7).
            Vector2 position = new Vector2(transform.position.x, transform.position.z) + UnityEngine.Random.Range(2f, reach) * new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)).normalized;
            // Coordinates are rounded to whole numbers so the target lands on a grid cell.
            target = new Block(null, Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), true);
        } else {
            target = (Block) blocksInRange[index];
        }

        GameObject lavaGlob = Instantiate(lavaGlobPrefab, transform);
        // The glob is spawned as a child at fixed local offsets and one tenth scale.
        lavaGlob.transform.localPosition = new Vector3(1.19f, 2.38f, 1.22f);
        lavaGlob.transform.localEulerAngles = new Vector3(45f, 45f, 0);
        lavaGlob.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        lavaGlob.GetComponent<LavaGlob>().SetTarget(target);

        if (lavaSpurtSource != null) {
            lavaSpurtSource.Play();
        }
    }

    private void TrySpit() {
        if (Vector3.Distance(transform.position, PathfinderAI.instance.transform.position) < activeRadius) {
            anim.SetTrigger("spit");
            Invoke("TrySpit", lavaInterval);
        }
        else {
            // Disabling the Animator stops the spit animation until StartSpitting enables it
            // again.
            anim.enabled = false;
            Invoke("CheckDistance", recheckTime);
        }
    }
}
