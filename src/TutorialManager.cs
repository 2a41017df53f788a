/*
 * Drives two tutorial hints, a placement prompt and a rotation prompt, from static state and one
 * scene instance that Awake stores so the static entry points can schedule Unity Invoke calls.
 * GameStarted aims the placement prompt at the tile beside the start block's open side, and the
 * prompt then replays itself every 2.75 seconds until BlockPlaced or HideAll cancels it.
 * BlockPlaced counts placements until any block is rotated and, from the fourth one, schedules the
 * rotation prompt at the placed position. ShowPlacePromptAtOutlines reuses the placement prompt at
 * a random visible outline for dead ends. Awake must run before any static call, since every one
 * of them dereferences instance.
 */
using System.Collections;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    public Animator placementTip;
    DismissTutorial placementDismissTutorial;
    public Animator rotationTip;
    DismissTutorial rotationDismissTutorial;
    /// <summary>
    /// Starts at 0, so a dead-end request made within the first second of play is ignored.
    /// </summary>
    static float lastTimeShown;
    /// <summary>
    /// Set when a dead-end prompt is scheduled and cleared only by BlockPlaced or an empty outline
    /// set, so at most one dead-end prompt runs per placement.
    /// </summary>
    static bool showingAtDeadEnd;
    static Vector3 outlinePosition;
    private static float TIME_BETWEEN_DEAD_END_PROMPTS = 1;
    private static float TIME_TO_PLACE_PROMPT = 1;

    static int placesMade;
    static bool blockRotated;

    private static float TIME_TO_PLACE_PROMPT_AGAIN = 2.75f;
    /// <summary>
    /// Never assigned here, so it keeps the default 0 and the rotation prompt is scheduled with no
    /// delay.
    /// </summary>
    private static float TIME_TO_ROTATION_PROMPT;
    private static int PLACES_TO_ROTATION_PROMPT = 4;

    static Vector3 rotatableBlockPosition;

    public static TutorialManager instance;

    void Awake() {
        instance = this;
        // Each tip's DismissTutorial child is given that tip's Animator.
        placementDismissTutorial = placementTip.gameObject.GetComponentInChildren<DismissTutorial>();
        placementDismissTutorial.SetAnimator(placementTip);
        rotationDismissTutorial = rotationTip.gameObject.GetComponentInChildren<DismissTutorial>();
        rotationDismissTutorial.SetAnimator(rotationTip);
        Reset();
    }

    public static void Reset() {
        placesMade = 0;
        blockRotated = false;
    }

    public static void GameStarted(RotateBlock startBlock) {

        // Sides are tested in the order north, south, west, east, so a block open both north and
        // east puts the outline at (0, 0, 1).
        if (startBlock.OpenNorth()) {
            outlinePosition = new Vector3(0, 0, 1);
        }
        else if (startBlock.OpenSouth()) {
            outlinePosition = new Vector3(0, 0, -1);
        }
        else if (startBlock.OpenWest()) {
            outlinePosition = new Vector3(-1, 0, 0);
        }
        else if (startBlock.OpenEast()) {
            outlinePosition = new Vector3(1, 0, 0);
        }
        else {
            // A start block with no open side gets no placement prompt at all.
            return;
        }

        instance.Invoke("ShowPlacePrompt", TIME_TO_PLACE_PROMPT);
    }

    public static void HideAll() {
        // With no argument this cancels every pending Invoke on this component, so both the
        // placement loop and a scheduled rotation prompt stop.
        instance.CancelInvoke();
        instance.HidePlacePrompt();
        instance.HideRotationPrompt();
    }

    void ShowPlacePrompt() {
        // Returning here without rescheduling ends the repeat loop while the rotation tip is on
        // screen.
        if (rotationTip.gameObject.activeSelf) {
            return;
        }
        print("Show place prompt at position: " + outlinePosition);
        placementTip.gameObject.transform.position = outlinePosition;
        placementTip.gameObject.SetActive(true);
        placementTip.Play("PlacementTip");
        // Rescheduling itself makes the prompt repeat until BlockPlaced, HideAll or a visible
        // rotation tip stops it.
        instance.Invoke("ShowPlacePrompt", TIME_TO_PLACE_PROMPT_AGAIN);
    }

    public void HidePlacePrompt() {
        placementTip.Play("Dummy");
        placementTip.gameObject.SetActive(false);
    }

    public static void BlockPlaced(Vector3 rotatableBlockPosition)
    {
        if (instance.placementTip.gameObject.activeSelf) {
            instance.HidePlacePrompt();
        }
        if (instance.IsInvoking("ShowPlacePrompt")) {
            instance.CancelInvoke("ShowPlacePrompt");
        }

        showingAtDeadEnd = false;

        // After any rotation the count stops for good, until Reset clears blockRotated.
        if (!blockRotated) {
            ++placesMade;
            // Any placement at or past the fourth cancels a pending rotation prompt and
            // reschedules it at the newest position.
            if (placesMade >= PLACES_TO_ROTATION_PROMPT) {
                if (instance.IsInvoking("ShowRotationPrompt")) {
                    instance.CancelInvoke("ShowRotationPrompt");
                }
                // The parameter has the same name as the static field, hence the class-qualified
                // assignment.
                TutorialManager.rotatableBlockPosition = rotatableBlockPosition;
                instance.Invoke("ShowRotationPrompt", TIME_TO_ROTATION_PROMPT);
            }
        }
    }

    public static void ShowPlacePromptAtOutlines() {
        if (showingAtDeadEnd || Time.time - lastTimeShown < TIME_BETWEEN_DEAD_END_PROMPTS) {
            return;
        }
        print("Time: " + Time.time);
        print("last time shown: " + lastTimeShown);
        print("Diff : " + (Time.time - lastTimeShown));
        lastTimeShown = Time.time;
        showingAtDeadEnd = true;
        // Outlines are read from static PrefabHolder fields; only those active in the hierarchy
        // are candidates.
        GameObject[] outlines = new GameObject[] { PrefabHolder.northOutline, PrefabHolder.southOutline, PrefabHolder.westOutline, PrefabHolder.eastOutline };
        ArrayList activeOutlines = new ArrayList();
        foreach (GameObject outline in outlines) {
            if (outline.activeSelf) {
                activeOutlines.Add(outline);
            }
        }
        // The flag is cleared so a later call can retry, though lastTimeShown was already updated,
        // so that retry waits another second.
        if (activeOutlines.Count == 0) {
            showingAtDeadEnd = false;
            return;
        }
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Count -
        // 1.
        outlinePosition = ((GameObject) activeOutlines[Random.Range(0, activeOutlines.Count)]).transform.position;
        instance.Invoke("ShowPlacePrompt", TIME_TO_PLACE_PROMPT);
    }

    public static void BlockRotated() {
        blockRotated = true;
        instance.CancelInvoke("ShowRotationPrompt");
        if (instance.rotationTip.gameObject.activeSelf) {
            instance.HideRotationPrompt();
        }
    }

    void ShowRotationPrompt() {
        // Resetting the count means another four placements are needed before the rotation prompt
        // is shown again.
        placesMade = 0;
        print("Show rotation prompt at position: " + rotatableBlockPosition);
        rotationTip.gameObject.transform.position = rotatableBlockPosition;
        rotationTip.gameObject.SetActive(true);
        rotationTip.Play("RotationTip");
    }

    public void HideRotationPrompt() {
        rotationTip.Play("Dummy");
        rotationTip.gameObject.SetActive(false);
    }

}
