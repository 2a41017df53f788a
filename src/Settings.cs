/*
 * Holds game-wide constants and saved preferences in statics, and drives the options buttons for
 * battery saver and sound. Awake hides its own object, then loads saved values from PlayerPrefs
 * and applies them to frame rate, anti-aliasing, audio and button looks. Points are stored per
 * character under the character's internal name. The corner label comes from MenuControl.instance,
 * so MenuControl.Awake must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class Settings : MonoBehaviour, OnClickable {

	public static string PlayServicesLeaderboard = "YOUR_PLAY_SERVICES_LEADERBOARD_ID";
	public static string AppStoreLeaderboard = "YOUR_APP_STORE_LEADERBOARD_ID";
    public static string AppStoreAppID = "YOUR_APP_STORE_APP_ID";

    //Share
    public static string ShareURL = "https://share.example/littlesurvivors";

    //High score and other stats
	public static int HighScore;

    //IAP
    public static string androidSmallCurrencyID = "small_currency";
    public static string iOSSmallCurrencyID = "small_currency";

    /// <summary>
    /// Currency granted by one purchase of the small pack.
    /// </summary>
    public static int SmallCurrencyAmount = 300;

    //reward per ad
    public static int videoReward = 20;

    /// <summary>
    /// Starts true, and SetSoundOn flips it only when the requested state differs.
    /// </summary>
    public static bool SoundOn = true;

    public Color clickedColor;
	public Color normalColor;

    public Image[] batteryButtons;
    public Text[] batteryTexts;

    public Image[] soundButtons;
    public Text[] soundTexts;

    string batteryMessage = "Enabling battery-saver mode will reduce game quality in order to use less power. \n\nDo you want to continue?";

    public static int Points;

    public static bool usingTestTrack;

    public static bool SaveBattery;
    public static bool FirstTime;
    public static bool WarnedAboutBattery;

	string saveBatteryOnText = "Saving Battery";
	string saveBatteryOffText = "Saver Off";

	string soundOnText = "Sound On";
	string soundOffText = "Muted";

    /// <summary>
    /// Target frame rates for each mode. The anti-aliasing pair have no initializer, so both start
    /// at 0.
    /// </summary>
    public static int batterySaverOnTargetFPS = 20;
    public static int batterySaverOffTargetFPS = 40;
    public static int batterySaverOnAntiAliasing;
    public static int batterySaverOffAntiAliasing;

    static Text cornerScore;

	void Awake () {
        // vSync is turned off so that Application.targetFrameRate takes effect.
        QualitySettings.vSyncCount = 0;
        transform.localScale = Vector3.one;
		// Only the object is hidden. Statics and values loaded below stay available.
		gameObject.SetActive (false);

        SetSaveBattery (PlayerPrefs.GetInt("SaveBattery"));
        // A stored 0 means on and 1 means muted, so a missing key (read as 0) leaves sound on.
        SetSoundOn(PlayerPrefs.GetInt("SoundOn") == 0);

        // A missing key reads as 0, so the first launch sees FirstTime true and then stores 1.
        FirstTime = PlayerPrefs.GetInt ("FirstTime") == 0 ? true : false;
        WarnedAboutBattery = PlayerPrefs.GetInt ("WarnedAboutBattery") == 1 ? true : false;

        if (FirstTime)
            PlayerPrefs.SetInt ("FirstTime", 1);

        HighScore = PlayerPrefs.GetInt("BestScore");

		cornerScore = MenuControl.instance.currencyText;

	}

	public static void UseNewCharactersPoints () {
		// Reads the key made of the current character's internalName plus "_Points" and shows the
		// result in the corner.
		Points = PlayerPrefs.GetInt (PathfinderAI.instance.GetCharacter().internalName + "_Points");
		cornerScore.text = Points + "";
	}

	/// <summary>
	/// Also writes Points back under the current character's key, without calling PlayerPrefs.Save.
	/// </summary>
	public static void UpdateCornerScore () {
		cornerScore.text = Points + "";
		PlayerPrefs.SetInt (PathfinderAI.instance.GetCharacter().internalName + "_Points", Points);
	}

	public static bool SetHighScore (int storedScore) {
		// Only a strictly higher score is stored and returns true. An equal score returns false.
		if (storedScore > HighScore) {
			HighScore = storedScore;
            PlayerPrefs.SetInt("BestScore", HighScore);
            PlayerPrefs.Save();
			cornerScore.text = Points + "";
			return true;
		}
		return false;
	}
    /// <summary>
    /// clickStatus 0 or 1 applies a saved or supplied value directly. 2 is a button press: turning
    /// on needs confirmation, while turning off happens at once and is saved.
    /// </summary>
    public void SetSaveBattery(int clickStatus)
    {
        // 2 indicates a human click. This is an automatic playerPrefs save and some confirmation flow
        if (clickStatus == 2)
        {
            if (!SaveBattery)
            {
                // Passes true so the warning appears even while the options page marks a message
                // as showing. Confirming calls OnClick, which enables the saver.
                MessageSystem.Create(true)
                    .SetDouble()
                    .SetTitle("Caution")
                    .SetBodyText(batteryMessage)
                    .SetConfirmText("Enable Anyway")
                    .SetOnClickDelegate(this);
                // Returns before any change, so the saver stays off until the warning is
                // confirmed.
                return;
            }
            else
            {
                SaveBattery = !SaveBattery;
                PlayerPrefs.SetInt("SaveBattery", SaveBattery ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
        // from setup or possibly purchase code
        else
        {
            SaveBattery = clickStatus == 1;
        }

        if (SaveBattery)
        {
            SetSaveBatteryOn();
        }
        else
        {
            SetSaveBatteryOff();
        }
    }

    public void OnClick()
    {
        WarnedAboutBattery = true;
        PlayerPrefs.SetInt("WarnedAboutBattery", 1);
        SaveBattery = true;
        PlayerPrefs.SetInt("SaveBattery", 1);
        PlayerPrefs.Save();
        SetSaveBatteryOn();
    }

    void SetSaveBatteryOn()
    {
        Application.targetFrameRate = batterySaverOnTargetFPS;
        QualitySettings.antiAliasing = batterySaverOnAntiAliasing;

        for (int i = 0; i < batteryButtons.Length; i++)
        {
            batteryButtons[i].color = clickedColor;
        }

        for (int i = 0; i < batteryTexts.Length; i++)
        {
            batteryTexts[i].text = saveBatteryOnText;
        }
    }

    void SetSaveBatteryOff ()
    {
        Application.targetFrameRate = batterySaverOffTargetFPS;
        QualitySettings.antiAliasing = batterySaverOffAntiAliasing;

        for (int i = 0; i < batteryButtons.Length; i++)
        {
            batteryButtons[i].color = normalColor;
        }

        for (int i = 0; i < batteryTexts.Length; i++)
        {
            batteryTexts[i].text = saveBatteryOffText;
        }
    }

    public void ToggleSoundOn () {
		 SetSoundOn (!SoundOn);
		 // Saved inverted: 0 for on, 1 for muted.
		 PlayerPrefs.SetInt ("SoundOn", SoundOn ? 0 : 1);
		 PlayerPrefs.Save ();
	}

	void SetSoundOn (bool on) {

		// SoundSystem is told only about real changes; the button looks are refreshed on every
		// call.
		if (SoundOn != on) {
			SoundOn = !SoundOn;
			SoundSystem.SetSoundOn(SoundOn);
		}

        if (SoundOn)
        {
            foreach (Image ico in soundButtons)
            {
                ico.color = normalColor;
            }
            foreach (Text txt in soundTexts)
            {
                txt.text = soundOnText;
            }
        }
        else
        {
            foreach (Image ico in soundButtons)
            {
                ico.color = clickedColor;
            }
            foreach (Text txt in soundTexts)
            {
                txt.text = soundOffText;
            }
        }
    }

    public void DeletePlayerPrefs()
    {
        // Clears every saved preference, including high score and per-character points. The
        // statics keep their current values until they are loaded again.
        PlayerPrefs.DeleteAll();
    }
}
