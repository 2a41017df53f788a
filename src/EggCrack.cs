/*
 * Plays an egg-hatching sequence built from 2D pieces. StartHatch puts every piece in a fixed
 * start pose, activates the animator and fires its "hatch" trigger. The public Launch methods each
 * throw one shell piece with an impulse and a random spin, turn on its collider and play its own
 * crack sound. EndHatch then turns off the four shell colliders at random moments within a second,
 * drops the main piece at one second with the triumph music, and hides the object at two seconds.
 * The audio sources are static, so the last EggCrack to run Awake owns them.
 */
using UnityEngine;

public class EggCrack : MonoBehaviour {

    public Animator anim;
    public Collider2D mainCol;
    public Rigidbody2D mainRB;
    public Rigidbody2D leftRB;
    public Collider2D leftCol;
    public Rigidbody2D rightRB;
    public Collider2D rightCol;
    public Rigidbody2D topRB;
    public Collider2D topCol;
    public Rigidbody2D extraRB;
    public Collider2D extraCol;

    private static AudioSource eggCrack1Source;
    private static AudioSource eggCrack2Source;
    private static AudioSource eggCrack3Source;
    private static AudioSource eggCrack4Source;
    private static AudioSource eggRockSource;

    void Awake()
    {
        eggCrack1Source = SoundSystem.AddAudio(SoundSystem.instance.eggCrackClip1, gameObject, SoundSystem.instance.eggCrack1Volume, SoundSystem.instance.eggCrack1Pitch, false, false, true, 7f);
        eggCrack2Source = SoundSystem.AddAudio(SoundSystem.instance.eggCrackClip2, gameObject, SoundSystem.instance.eggCrack2Volume, SoundSystem.instance.eggCrack2Pitch, false, false, true, 7f);
        eggCrack3Source = SoundSystem.AddAudio(SoundSystem.instance.eggCrackClip3, gameObject, SoundSystem.instance.eggCrack3Volume, SoundSystem.instance.eggCrack3Pitch, false, false, true, 7f);
        eggCrack4Source = SoundSystem.AddAudio(SoundSystem.instance.eggCrackClip4, gameObject, SoundSystem.instance.eggCrack4Volume, SoundSystem.instance.eggCrack4Pitch, false, false, true, 7f);
        eggRockSource = SoundSystem.AddAudio(SoundSystem.instance.eggRockClip, gameObject, SoundSystem.instance.eggRockVolume, SoundSystem.instance.eggRockPitch, false, false, true, 7f);
    }

    public void StartHatch()
    {
        // Pieces are posed before the animator starts, so a repeated hatch begins from the same
        // layout.
        ResetPieces();
        anim.gameObject.SetActive(true);
        anim.SetTrigger("hatch");
        SoundSystem.FadeMenuMusicFor(6f, 0.4f);
    }

    public void PlayRocking()
    {
        eggRockSource.Play();
    }

    public void EndHatch()
    {
        // Each shell collider is turned off at its own random moment within a second, so the
        // pieces stop colliding at different times.
        Invoke("DropRight", Random.Range(0f, 1f));
        Invoke("DropLeft", Random.Range(0f, 1f));
        Invoke("DropTop", Random.Range(0f, 1f));
        Invoke("DropExtra", Random.Range(0f, 1f));
        // Runs at one second, at or after every random drop above.
        Invoke("DropMain", 1f);

        Invoke("Deactivate", 2f);
    }

    void DropRight()
    {
        rightCol.enabled = false;
    }

    void DropLeft()
    {
        leftCol.enabled = false;
    }

    void DropTop()
    {
        topCol.enabled = false;
    }

    void DropExtra()
    {
        extraCol.enabled = false;
    }

    void DropMain()
    {
        SoundSystem.triumphMusicSource.Play();
        // ResetPieces holds the main piece kinematic with zero gravity; this lets it fall, with
        // its collider off.
        mainRB.gravityScale = 1f;
        mainRB.isKinematic = false;
        mainCol.enabled = false;
    }

    void Deactivate()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Poses are fixed local coordinates; the main piece is frozen, and the shell colliders stay as
    /// they are until a Launch call turns them on.
    /// </summary>
    public void ResetPieces()
    {
        mainRB.gravityScale = 0f;
        mainRB.isKinematic = true;
        mainCol.enabled = true;

        mainRB.transform.localPosition = new Vector3(0f, -4.64f, 0f);

        leftRB.transform.localPosition = new Vector3(-1.52f, 1.11f, 0f);
        leftRB.transform.localEulerAngles = new Vector3(0f, 0f, -7.7f);

        rightRB.transform.localPosition = new Vector3(1.55f, 2.79f, 0f);
        rightRB.transform.localEulerAngles = new Vector3(0f, 0f, 99f);

        topRB.transform.localPosition = new Vector3(-0.5f, 3.26f, 0f);
        topRB.transform.localEulerAngles = new Vector3(0f, 0f, -11f);

        extraRB.transform.localPosition = new Vector3(1.83f, 1.19f, 0f);
        extraRB.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
    }

    public void LaunchRightPiece()
    {
        // The Vector3 converts to Vector2, dropping z. In Unity 2D negative torque spins
        // clockwise, so the right and extra pieces turn clockwise and the top and left pieces
        // counter-clockwise.
        rightRB.AddForce(new Vector3(1.75f, 2.5f, 0f), ForceMode2D.Impulse);
        rightRB.AddTorque(Random.Range(-0.5f, 0f), ForceMode2D.Impulse);
        // Turns the collider back on after an earlier EndHatch turned it off.
        rightCol.enabled = true;
        eggCrack1Source.Play();
    }

    public void LaunchTopPiece()
    {
        topRB.AddForce(new Vector3(-1.25f, 4f, 0f), ForceMode2D.Impulse);
        topRB.AddTorque(Random.Range(0f, 0.5f), ForceMode2D.Impulse);
        topCol.enabled = true;
        eggCrack2Source.Play();
    }

    public void LaunchLeftPiece()
    {
        leftRB.AddForce(new Vector3(-1.25f, 3.5f, 0f), ForceMode2D.Impulse);
        leftRB.AddTorque(Random.Range(0f, 0.5f), ForceMode2D.Impulse);
        leftCol.enabled = true;
        eggCrack3Source.Play();
    }

    public void LaunchExtraPiece()
    {
        extraRB.AddForce(new Vector3(1.25f, 2.75f, 0f), ForceMode2D.Impulse);
        extraRB.AddTorque(Random.Range(-0.5f, 0f), ForceMode2D.Impulse);
        extraCol.enabled = true;
        eggCrack4Source.Play();
    }
}
