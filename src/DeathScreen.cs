/*
 * Runs the end-of-run screen. Prepare writes the score and high score, puts a set of physics
 * bodies back at their recorded local positions and freezes them, hides the ropes, and turns on
 * exactly one promotional panel. The screen object is switched on 1.45 seconds later, and at 1.5
 * seconds the ropes reappear and the bodies are released, so the pieces are in place before they
 * become visible and fall. Shared state sits in statics that Awake fills from the single instance,
 * so Prepare needs Awake to have run first.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DeathScreen : MonoBehaviour {

	/// <summary>
	/// Set by ResetNewCharButton and read again by CheckEnabledPlanks in the same Prepare call.
	/// </summary>
	private static bool canAffordNewChar;
	private static bool hasRemainingCharacters;

	public Animation newCharacterButtonAnimator;
	public GameObject newCharacterButtonParticles;

	public GameObject sharePanel;
	public GameObject newCharPanel;
	public GameObject rewardedVideoPanel;
	public GameObject likeUsPanel;
	public GameObject rateUsPanel;
	public GameObject buyMorePanel;

	public Rigidbody[] resettableObjects;
	/// <summary>
	/// Index-aligned with resettableObjects and captured in Awake, before anything has moved the
	/// bodies.
	/// </summary>
	private Vector3[] baseLocalPositions;

	public RopeRenderer[] ropes;
	/// <summary>
	/// visibleRopes is copied from the first rope in Start, so ropes must not be empty; the
	/// transparent color is white with zero alpha.
	/// </summary>
	private Color transparentRopes;
	private Color visibleRopes;

	public Text highScoreText;
	private static Text rewardedVideoPanelText;
	private static Text buyMorePanelText;
	/// <summary>
	/// Each chance is compared with a fresh 0–1 draw in CheckEnabledPlanks, and a draw happens only
	/// when every earlier branch has failed.
	/// </summary>
	private static float NEW_CHAR_CHANCE = 0.33f;
	private static float RATE_CHANCE = 0.33f;
	private static float VIDEO_CHANCE = 0.67f;
	private static float BUY_MORE_CHANCE = 0.5f;

	public Text scoreText;
	private static DeathScreen instance;

	public static Canvas canvas;

	void Awake()
	{
		instance = this;
		baseLocalPositions = new Vector3[resettableObjects.Length];
		for (int i = 0; i < resettableObjects.Length; i++)
		{
			baseLocalPositions[i] = resettableObjects[i].transform.localPosition;
		}
		canvas = GetComponent<Canvas>();

		// Each label is the first Text found under its panel.
		rewardedVideoPanelText = rewardedVideoPanel.GetComponentInChildren<Text>();
		buyMorePanelText = buyMorePanel.GetComponentInChildren<Text>();
	}

	void Start()
	{
		// Start runs after Awake, so instance and the caches are already set when the object hides
		// itself here and waits for Enable.
		canvas.renderMode = RenderMode.WorldSpace;
		visibleRopes = ropes[0].image.color;
		transparentRopes = new Color(1, 1, 1, 0);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// The button animates and emits particles only when the player can pay for a character and
	/// locked ones remain; otherwise its rotation is zeroed so the stopped animation does not leave
	/// it tilted.
	/// </summary>
	private static void ResetNewCharButton()
	{
		canAffordNewChar = Settings.Points >= Charousel.GetNewCharacterCost();
		ArrayList lockedChars = Charousel.instance.GetLockedCharacters();
		hasRemainingCharacters = lockedChars.Count > 0;
		bool enableNewCharButton = canAffordNewChar && hasRemainingCharacters;
		instance.newCharacterButtonAnimator.enabled = enableNewCharButton;
		instance.newCharacterButtonParticles.SetActive(enableNewCharButton);
		if (!enableNewCharButton)
		{
			instance.newCharacterButtonAnimator.gameObject.transform.localEulerAngles = Vector3.zero;
		}
	}

	public static void Prepare()
	{
		int score = MenuControl.gameController.GetScore();
		instance.scoreText.text = "Score: " + score + "m";

		for (int i=0; i < instance.resettableObjects.Length; i++)
		{
			instance.resettableObjects[i].transform.localPosition = instance.baseLocalPositions[i];
			// Kinematic bodies hold their restored positions until MakeNotKinematic releases them.
			instance.resettableObjects[i].isKinematic = true;
		}

		rewardedVideoPanelText.text = "Free " + Character.instance.currencyNamePlural + "!";
		buyMorePanelText.text = "Buy more " + Character.instance.currencyNamePlural;

		instance.highScoreText.text = "High Score\n" + Settings.HighScore + 'm';
		// Invoke looks methods up by name, so these strings must match the method names.
		instance.Invoke("Enable", 1.45f);
		instance.Invoke("MakeNotKinematic", 1.5f);

		instance.CheckEnabledPlanks(score);
		instance.HideRopes();
	}

	public void PromptPurchase()
	{
		Charousel.ShowPurchaser("Buy More");
	}

	private void Enable()
	{
		gameObject.SetActive(true);
	}

	private void HideRopes()
	{
		foreach (RopeRenderer rope in ropes)
		{
			rope.image.color = transparentRopes;
		}
	}

	private void ShowRopes()
	{
		foreach (RopeRenderer rope in ropes)
		{
			rope.image.color = visibleRopes;
		}
	}

	/// <summary>
	/// Panels are chosen in priority order: share on a new high score, then new character, rating,
	/// video and buy-more, with like-us as the fallback. A score of 120 against a pre-run best of
	/// 100 always shows share.
	/// </summary>
	private void CheckEnabledPlanks(int score)
	{
		ResetNewCharButton();

		sharePanel.SetActive(false);
		newCharPanel.SetActive(false);
		rewardedVideoPanel.SetActive(false);
		likeUsPanel.SetActive(false);
		rateUsPanel.SetActive(false);
		buyMorePanel.SetActive(false);

		// True when the player could not afford a character before the run; combined with
		// canAffordNewChar, the new-character panel is then forced rather than rolled.
		bool needsCurrency = GameControl.pregameCurrency < Charousel.GetNewCharacterCost();

		bool enableNewCharButton = canAffordNewChar && hasRemainingCharacters;
		if (score > GameControl.pregameHighScore)
		{
			sharePanel.SetActive(true);
		}
		else if (enableNewCharButton && (needsCurrency || Random.Range(0f, 1f) < NEW_CHAR_CHANCE))
		{
			newCharPanel.SetActive(true);
		}
		else if (!ControlRating.Rated && ControlRating.PlayedEnough && Random.Range(0f, 1f) < RATE_CHANCE)
		{
			rateUsPanel.SetActive(true);
		}
		else if (AdMobAdControl.rewardBasedVideo.IsLoaded() && Random.Range(0f, 1f) < VIDEO_CHANCE)
		{
			rewardedVideoPanel.SetActive(true);
		}
		else if (hasRemainingCharacters && !canAffordNewChar && Random.Range(0f, 1f) < BUY_MORE_CHANCE)
        {
			buyMorePanel.SetActive(true);
        }
		else
		{
			likeUsPanel.SetActive(true);
		}
	}

	private void MakeNotKinematic()
	{
		ShowRopes();
		for (int i = 0; i < instance.resettableObjects.Length; i++)
		{
			instance.resettableObjects[i].isKinematic = false;
		}
	}
}
