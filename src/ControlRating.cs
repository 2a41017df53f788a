/*
 * Decides when to show a rating popup and handles its confirm button. Awake counts app launches in
 * player prefs and resets the stored count once it reaches launchesForRequest. It then counts the
 * launch as a game. CountGame schedules the popup after popupDelay seconds once either the launch
 * threshold or the game threshold is met, unless the player has already rated. Confirming stores
 * the rated flag permanently and opens the store page.
 */
using UnityEngine;

public class ControlRating : MonoBehaviour, OnClickable
{
    public static bool Rated;

    public int launchesForRequest = 3;

    public int gamesForRequest = 6;

    private static int LaunchesSinceLastRequest;

    private static int gamesSinceShown;

    public static bool PlayedEnough;

    public float popupDelay = 1.5f;

    private static ControlRating instance;

    public static bool canPopUp = true;

    private void Awake()
    {
        instance = this;

        Rated = PlayerPrefs.GetInt("DontAskRating") == 1;
        // For example, a stored 2 with launchesForRequest at 3 gives 3. That meets the threshold,
        // so 0 is stored.
        LaunchesSinceLastRequest = PlayerPrefs.GetInt("LaunchesSinceLastRequest") + 1;

        if (LaunchesSinceLastRequest >= launchesForRequest)
        {
            PlayedEnough = true;
            PlayerPrefs.SetInt("LaunchesSinceLastRequest", 0);
        }
        else
        {
            PlayerPrefs.SetInt("LaunchesSinceLastRequest", LaunchesSinceLastRequest);
        }

        PlayerPrefs.Save();

        CountGame();
    }

    public static void CountGame()
    {
        gamesSinceShown++;

        if (!Rated)
        {
            // This reads the thresholds from instance, so Awake must have run before any CountGame
            // call.
            if (LaunchesSinceLastRequest >= instance.launchesForRequest || gamesSinceShown >= instance.gamesForRequest)
            {
                LaunchesSinceLastRequest = 0;
                gamesSinceShown = 0;
                instance.Invoke("AutomaticRatePopup", instance.popupDelay);

                if (LaunchesSinceLastRequest >= instance.launchesForRequest)
                {
                    LaunchesSinceLastRequest = 0;
                }
            }
        }
    }

    // Invoke calls only a method without parameters.
    void AutomaticRatePopup()
    {
        RatePopup();
    }

    public void RatePopup(bool fromUI = false)
    {
        // Automatic popups give way when the menu UI is blocked, and calls from the UI always open
        // the popup.
        if (fromUI == false && MenuControl.blockMenuUI)
        {
            return;
        }

        if (fromUI || canPopUp)
        {
            MessageSystem.Create(true).SetDouble().SetTitle("Rating").SetBodyText("Are you enjoying yourself?")
                .SetConfirmText("Rate Us").SetOnClickDelegate(this);
        }
    }

    public void OnClick()
    {
        PlayerPrefs.SetInt("DontAskRating", 1);
        PlayerPrefs.Save();

        Rated = true;
        Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
    }
}
