using System.Collections;
using UnityEngine;

/// <summary>
/// Keeps the camera rig over the active character, pans down after a fall and brings the death
/// screen down into view.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    private static float FOLLOW_RATE = 5f;
    private static float PAN_DOWN_DURATION = 1f;
    private static float DEATH_SCREEN_DROP = 10f;
    private static float DEATH_SCREEN_DURATION = 0.75f;

    public static CameraFollow instance;
    // Set while the character drops onto the start tile; its landing clears it.
    public static bool fallingAtMenu;

    private static Transform target;

    private Vector3 offset;
    private Vector3 deathScreenOffset;

    void Awake()
    {
        instance = this;
        // The scene places the rig over the start tile, where the character starts.
        offset = transform.position;
    }

    void Start()
    {
        // The death screen is revealed where the scene places it relative to the rig.
        deathScreenOffset = DeathScreen.canvas.transform.position - transform.position;
        RefreshPathfinder();
        LockOntoTarget(true, true);
    }

    void LateUpdate()
    {
        transform.position = Vector3.Lerp(transform.position, GoalPosition(), Time.deltaTime * FOLLOW_RATE);
    }

    /// <summary>
    /// Only the ground position is followed, so jumps and falls do not move the view.
    /// </summary>
    private Vector3 GoalPosition()
    {
        return new Vector3(target.position.x, 0f, target.position.z) + offset;
    }

    public static void RefreshPathfinder()
    {
        target = PathfinderAI.instance.transform;
    }

    public static void Begin()
    {
        instance.LockOntoTarget(false, false);
    }

    public static void Reset()
    {
        // Play again puts the death screen away, with any reveal still pending; DeathScreen.Prepare
        // shows it again.
        instance.CancelInvoke("RevealDeathScreenFromAbove");
        DeathScreen.canvas.gameObject.SetActive(false);
        instance.LockOntoTarget(true, true);
    }

    /// <summary>
    /// instant moves the rig at once rather than letting it catch up; falling means the character
    /// is dropping onto the start tile, and the menu waits for its landing.
    /// </summary>
    public void LockOntoTarget(bool instant, bool falling)
    {
        StopCoroutine("PanningDown");
        StopCoroutine("RevealingDeathScreen");
        enabled = true;
        if (instant)
        {
            transform.position = GoalPosition();
        }
        if (falling)
        {
            fallingAtMenu = true;
            PathfinderAI.instance.StartCheckingStartAnim(true);
        }
    }

    public void PanDown()
    {
        StartCoroutine("PanningDown");
    }

    /// <summary>
    /// Runs while this is disabled; the view drops two screens.
    /// </summary>
    IEnumerator PanningDown()
    {
        Vector3 startPosition = transform.position;
        Vector3 goalPosition = startPosition - Vector3.up * Camera.main.orthographicSize * 4f;
        float progress = 0f;
        while (progress < 1f)
        {
            yield return null;
            progress += Time.deltaTime / PAN_DOWN_DURATION;
            if (progress > 1f)
            {
                progress = 1f;
            }
            transform.position = Vector3.Lerp(startPosition, goalPosition, progress * progress * (3f - 2f * progress));
        }
    }

    public void RevealDeathScreenFromAbove()
    {
        StopCoroutine("PanningDown");
        StartCoroutine("RevealingDeathScreen");
    }

    IEnumerator RevealingDeathScreen()
    {
        Transform deathScreen = DeathScreen.canvas.transform;
        Vector3 goalPosition = transform.position + deathScreenOffset;
        Vector3 startPosition = goalPosition + Vector3.up * DEATH_SCREEN_DROP;
        deathScreen.position = startPosition;
        float progress = 0f;
        while (progress < 1f)
        {
            yield return null;
            progress += Time.deltaTime / DEATH_SCREEN_DURATION;
            if (progress > 1f)
            {
                progress = 1f;
            }
            // Eases out, settling into place.
            deathScreen.position = Vector3.Lerp(startPosition, goalPosition, 1f - (1f - progress) * (1f - progress));
        }
    }
}
