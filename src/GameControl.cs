/*
 * Controls each run as a single instance. StartGame starts the managers and records the player's
 * currency and high score from before the run; EndGame stops them, stores any new high score,
 * prepares the death screen and winds the earthquakes down; Reset returns everything to the menu
 * state. It also owns score and currency: ChangeCurrency updates and saves the points, then two
 * coroutines pulse the currency label's parent up and back while counting the shown number toward
 * the new total. Static members depend on Awake and Start having run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GameControl : MonoBehaviour, GameController
{
	public Text scoreText;
	public Animator surpriseAnim;

    /// <summary>
    /// This fixed step keeps the pulse moving even when the remaining gap is tiny.
    /// </summary>
    private static Vector3 CONSTANT_SCALE_SHIFT = Vector3.one * 0.01f;

	private MenuControl menu;

	private int score = 0;
    private static bool uppingCurrency = false;
    private static bool downingCurrency = false;
	private static float textPulseRate = 0.7f;
	private static Vector3 startLocalCurrencyTextScale;
	private static Vector3 goalLocalCurrencyTextScale;
    private static int currencyTextToChangeBy = 0;
    private static Transform uiCurrencyParent;

	public bool gameActive = false;

    public static int pregameCurrency;
    public static int pregameHighScore;

    /// <summary>
    /// First grows the scale every 0.02 s by 70% of the gap plus 0.01 until it passes 1.2 times the
    /// start. From 1: 1.15, then 1.195, then 1.2085, which is clamped to 1.2. Then it counts the
    /// label and starts the shrink.
    /// </summary>
    IEnumerator AnimateUpCurrency()
    {
        uppingCurrency = true;
        while (uppingCurrency)
        {
			yield return new WaitForSeconds(0.02f);
            Vector3 newLocalScale = uiCurrencyParent.localScale + CONSTANT_SCALE_SHIFT + (goalLocalCurrencyTextScale - uiCurrencyParent.localScale) * textPulseRate;

            if (newLocalScale.x > goalLocalCurrencyTextScale.x)
            {
                newLocalScale = goalLocalCurrencyTextScale;
                uppingCurrency = false;
            }
            uiCurrencyParent.localScale = newLocalScale;
        }
        // Waits 0.1 / remaining seconds between steps, so large totals tick faster. Below 15 the
        // step is 1; otherwise it is remaining / 15 with integer division, so 30 steps by 2 down
        // to 28.
        while (Mathf.Abs(currencyTextToChangeBy) > 0)
        {
            yield return new WaitForSeconds(0.1f / Mathf.Abs(currencyTextToChangeBy));
            int changeDirection = 0;
            if (currencyTextToChangeBy > 0)
            {
                changeDirection = 1;
            }
            else
            {
                changeDirection = -1;
            }
            int relativeIncrement = Mathf.Abs(currencyTextToChangeBy) / 15;
            int increment = (Mathf.Abs(currencyTextToChangeBy) < 15 ? 1 : Mathf.CeilToInt(relativeIncrement)) * changeDirection;
            currencyTextToChangeBy -= increment;
            if ((changeDirection == 1 && currencyTextToChangeBy < 0) || (changeDirection == -1 && currencyTextToChangeBy > 0))
                currencyTextToChangeBy = 0;

            // Adds the step to the number currently shown, so the label must hold a plain integer.
            int startPoints = int.Parse(MenuControl.instance.currencyText.text);
            MenuControl.instance.currencyText.text = (startPoints + increment) + "";
        }
        StartCoroutine("AnimateDownCurrency");
    }

    IEnumerator AnimateDownCurrency()
    {
        downingCurrency = true;
        while (downingCurrency)
        {
			yield return new WaitForSeconds(0.02f);
            // Mirrors the grow step, shrinking by 70% of the gap plus 0.01 until the start scale
            // is reached.
            Vector3 newLocalScale = uiCurrencyParent.localScale - CONSTANT_SCALE_SHIFT - (uiCurrencyParent.localScale - startLocalCurrencyTextScale) * textPulseRate;

			if (newLocalScale.x < startLocalCurrencyTextScale.x)
			{
                newLocalScale = startLocalCurrencyTextScale;
                downingCurrency = false;
			}
            uiCurrencyParent.localScale = newLocalScale;
		}
	}

	public void UpScore(int amount = 1){
		score += amount;
		scoreText.text = score + "m";
	}

	public static void UpCurrency(int amount = 1)
    {
        ChangeCurrency(amount);
	}

    public static void DownCurrency(int amount = 1)
    {
        ChangeCurrency(-amount);
    }

    /// <summary>
    /// The label jumps to the previous total plus or minus 1, and the remaining amount is counted
    /// by AnimateUpCurrency. Gaining 10 from 50 shows 51 at once, then counts the other 9.
    /// </summary>
    public static void ChangeCurrency(int amount)
    {
        int previousPoints = Settings.Points;
        Settings.Points += amount;
        // Saved per character, under its internalName plus "_Points".
        PlayerPrefs.SetInt(PathfinderAI.instance.GetCharacter().internalName + "_Points", Settings.Points);

        if (amount > 1)
        {
            currencyTextToChangeBy = amount - 1;
        }
        else if (amount < -1)
        {
            currencyTextToChangeBy = amount + 1;
        }
        else
        {
            currencyTextToChangeBy = 0;
        }
        // Resets the scale and stops any running pulse, so overlapping changes restart from the
        // base size.
        uiCurrencyParent.localScale = startLocalCurrencyTextScale;
        if (uppingCurrency)
        {
            instance.StopCoroutine("AnimateUpCurrency");
            uppingCurrency = false;
        }
        if (downingCurrency)
        {
            instance.StopCoroutine("AnimateDownCurrency");
            downingCurrency = false;
        }
        instance.StartCoroutine("AnimateUpCurrency");

        int incrementer = 0;
        if (amount > 0)
        {
            incrementer = 1;
        }
        else
        {
            incrementer = -1;
        }
        MenuControl.instance.currencyText.text = (previousPoints + incrementer) + "";
    }

    private void ResetScore()
	{
		score = 0;
		scoreText.text = score + "m";
	}


	public bool GameActive()
	{
		return gameActive;
	}

	public void StartGame(MenuControl menu)
	{
		surpriseAnim.SetTrigger("Surprise");
		scoreText.enabled = true;

		this.menu = menu;

        PrefabHolder.StartNew();
		// UI input is unlocked 0.3 s after the run starts.
		Invoke("UnlockUI", 0.3f);
        TipGiver.canGiveTips = false;

        ControlRating.canPopUp = false;

        PathfinderAI.BeginNew();
		ObstacleManager.NewStart();
        TornadoManager.NewStart();
        PickupManager.NewStart();
        Earthquake.ReactivateScript();
        SpawnStartWorld.NewStart();
        CameraFollow.Begin();
		RotateBlock.Begin();

        PickupManager.instance.SpawnInitialLine();
		PathfinderAI.instance.GetCharacter().Jump();

        SoundSystem.StartGame();

		gameActive = true;

        // DeathScreen.CheckEnabledPlanks compares against these pre-run values.
        pregameCurrency = Settings.Points;
        pregameHighScore = Settings.HighScore;

        Invoke("ActivateRandomWeather", 5f);
    }

    private void ActivateRandomWeather()
    {
        WeatherManager.ActivateRandomWeather();
    }

    void UnlockUI()
    {
        RaycastManager.lockUI = false;
    }


    public int GetScore()
    {
        return score;
    }

	public void EndGame(){
		gameActive = false;
		if (score > Settings.HighScore)
		{
			// Stored before DeathScreen.Prepare runs, which is why the death screen compares with
			// pregameHighScore and not this new value.
			Settings.SetHighScore(score);
		}
		ObstacleManager.Stop();
        TornadoManager.Stop();
        PickupManager.Stop();
        DeathScreen.Prepare();
        Earthquake.DeactivateScript();
        SoundSystem.Die();
        // The camera reveal at 1.25 s comes shortly before DeathScreen enables itself at 1.45 s.
        CameraFollow.instance.Invoke("RevealDeathScreenFromAbove", 1.25f);
	}

	public void Reset()
	{
		scoreText.enabled = false;
		score = 0;
		scoreText.text = "0m";
		menu.Reset();
		ResetScore();
        TornadoManager.Reset();
		ObstacleManager.Reset();
        PickupManager.Reset();
        PrefabHolder.Reset();
		PathfinderAI.Reset(true);
        WeatherManager.Reset();

        TipGiver.canGiveTips = true;
		ControlRating.canPopUp = true;
        RaycastManager.lockUI = true;
        CameraZoom.Reset();
        CameraFollow.Reset();
		TutorialManager.Reset();
		SpawnStartWorld.Spawn();
		RotateBlock.Reset();
        SoundSystem.Reset();
	}

    public void PlayVideo()
    {
		AdMobAdControl.PlayVideo();
    }

    public void RewardVideoWatched()
    {
        UpCurrency(Settings.videoReward);
    }

    private void Start()
    {
        scoreText.enabled = false;
        RaycastManager.lockUI = true;
		// The pulse runs on the label's parent, and its peak is 1.2 times the scale cached here.
		startLocalCurrencyTextScale = MenuControl.instance.currencyText.transform.parent.localScale;
		goalLocalCurrencyTextScale = startLocalCurrencyTextScale * 1.2f;
        uiCurrencyParent = MenuControl.instance.currencyText.transform.parent;
	}

	/// <summary>
	/// Set in Awake; the static currency methods start coroutines through it.
	/// </summary>
	public static GameControl instance;

	void Awake() {
		instance = this;
	}
}
