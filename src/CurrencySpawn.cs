/*
 * Currency pickups: world pickups play their animation after a random 0 to 4 s delay, and when
 * something tagged Player enters their trigger they play a pickup sound and fly toward the UI
 * currency icon, adding their value once within 5 units of it. The pickup with isUI set is stored
 * as the static target. Each pickup builds its visual child from the active character's currency
 * prefab, and SetPrefab rebuilds the target's child.
 */
using UnityEngine;

public class CurrencySpawn : MonoBehaviour
{
    public AudioClip specialPickedUpAudioClip;
    public AudioClip[] pickedUpAudioClips;
    public bool isUI;

    private GameObject child;
    /// <summary>
    /// The UI pickup; world pickups fly to its position and take its layer.
    /// </summary>
    private static CurrencySpawn instance;
    private AudioSource pickedUpAudioSource;
    private Animation anim;
    private bool isSpecial;

    static public int SPECIAL_VALUE = 5;
    /// <summary>
    /// Currency added on reaching the target: 1, or SPECIAL_VALUE once MakeSpecial runs.
    /// </summary>
    private int value = 1;

    private bool flyingAway;
    private static float flyingAwaySpeed = 4f;

    void Awake()
    {
        anim = GetComponent<Animation>();

        if (isUI)
        {
            instance = this;

            anim.Play();
        }
        else
        {
            Invoke("StartAnimation", Random.Range(0, 4f));

            pickedUpAudioSource = SoundSystem.AddAudio(pickedUpAudioClips[Random.Range(0, pickedUpAudioClips.Length)], this.gameObject, SoundSystem.instance.currencyPickupVolume, SoundSystem.instance.currencyPickupPitch, false, false, true, 7);
        }
    }

    void Start()
    {
        SetInstancePrefab();
    }

    private void Update()
    {
        if (flyingAway)
        {
            // Speed is distance plus 40, times flyingAwaySpeed: at 100 units away the pickup moves
            // 560 units per second, so it never crawls near the end.
            Vector3 direction = Vector3.Normalize(instance.gameObject.transform.localPosition - transform.localPosition);
            float distance = Vector3.Magnitude(instance.gameObject.transform.localPosition - transform.localPosition);

            transform.localPosition = transform.localPosition + direction * (distance + 40) * Time.deltaTime * flyingAwaySpeed;

            if (Vector3.Distance(transform.localPosition, instance.transform.localPosition) < 5)
            {
                    GameControl.UpCurrency(value);
                    Destroy(gameObject);
            }
        }
    }

    public void StartAnimation()
    {
        CancelInvoke("StartAnimation");

        anim.Play();
    }

    static public void SetPrefab()
    {
        instance.SetInstancePrefab();
    }

    public void MakeSpecial()
    {
        // Until Start has made the child there is nothing to tint, so the call retries every 0.01
        // s.
        if (child == null)
        {
            Invoke("MakeSpecial", 0.01f);
            return;
        }

        isSpecial = true;
        pickedUpAudioSource.clip = specialPickedUpAudioClip;

        child.GetComponent<SpriteRenderer>().color = PathfinderAI.instance.GetCharacter().currencySpecialColor;

        value = SPECIAL_VALUE;
    }

    private void SetInstancePrefab()
    {
        if (child != null)
        {
            GameObject toDestroy = child;
            Destroy(toDestroy);
        }

        // The visual comes from the current character, so a character change needs it rebuilt.
        child = Instantiate(PathfinderAI.instance.GetCharacter().currencyPrefab, transform);

        if (isUI)
        {
            Transform[] transforms = child.GetComponentsInChildren<Transform>();
            foreach (Transform t in transforms)
                t.gameObject.layer = instance.gameObject.layer;
        }
    }

    void FlyAway()
    {
        GetComponent<Collider>().enabled = false;
        GetComponent<Animation>().enabled = false;

        // The old parent is destroyed and the pickup joins the UI target's parent, so their local
        // positions are compared in the same space.
        Transform p = transform.parent;
        transform.parent = instance.transform.parent;
        Destroy(p.gameObject);

        Transform[] transforms = GetComponentsInChildren<Transform>();
        foreach (Transform t in transforms)
            t.gameObject.layer = instance.gameObject.layer;

        flyingAway = true;
    }

    // Touching things
    void OnTriggerEnter(Collider col)
    {
        if (!isUI)
        {
            if (col.gameObject.tag == "Player")
            {
                pickedUpAudioSource.Play();
                // The parent is passed to PickupManager before FlyAway destroys it.
                PickupManager.instance.RemoveIfPresent(transform.parent.gameObject);

                FlyAway();
            }
        }
    }
}
