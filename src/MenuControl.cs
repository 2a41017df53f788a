/*
 * Runs the title menu. It owns the shared blockMenuUI flag that gates menu input, starts a run
 * through GameController and rebuilds the menu through Reset. Input stays blocked until UnblockUI
 * runs one second after Start. StartGame and ShowCharousel set the flag again, and CharouselHidden
 * clears it. Each animation is a chain of Invoke calls that reschedules itself until it reaches
 * its target. The game UI canvas and the clouds switch between following the camera and sitting in
 * world space as the carousel opens and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuControl : MonoBehaviour, OnClickable {

    /// <summary>
    /// Starts true, so nothing on the menu responds before UnblockUI runs. Most menu actions return
    /// early while it is set.
    /// </summary>
    public static bool blockMenuUI = true;

    public Transform clouds;
    public GameObject genericCurrencyPrefab;
    public Canvas gameUICanvas;
    public Canvas menuUICanvas;
    public Transform movableGameUICanvas;
    public Image fadingOverlayImage;
    public Text tapToPlayText;
    public static bool InGame;
    float fadeMessageDelay = 1.5f;

    public TipGiver tipGiver;
    public HighScoreShare HighScoreShare;

    public GameObject optionsPage;

    public Purchaser purchaser;
    /// <summary>
    /// Set in Awake. Static callers such as UnblockUI reach the menu through it.
    /// </summary>
    public static MenuControl instance;

    //designates whether to skip menu on return. Set to good defaults.
    public static bool straightToCharousel;

    public Text currencyText;

    [HideInInspector]
    public static GameController gameController;

    bool optionsPageOpen;

    Vector3 cloudLocalPositionInCamera;
    Vector3 cloudLocalPositionInCameraAboveScreen;
    float cloudRevealProgress;

    private void Awake() {

		instance = this;

        // Saves the clouds' resting offset under the camera, plus a copy at y -2.75 that
        // RevealClouds uses as the start of the falling reveal.
        cloudLocalPositionInCamera = clouds.localPosition;
        cloudLocalPositionInCameraAboveScreen = new Vector3(cloudLocalPositionInCamera.x, -2.75f, cloudLocalPositionInCamera.z);

        // Needs an object tagged GameController in the scene. It is looked up once and the result
        // is shared statically.
        gameController = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
    }

    private void Update() {

        // Escape closes the options page if it is open. Otherwise it asks whether to quit, and
        // confirming calls this object's OnClick.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (optionsPageOpen)
            {
                HideOptions();
            }
            else
            {
                MessageSystem.Create()
                    .SetDouble()
                    .SetTitle("Quit?")
                    .SetBodyText("Do you want to quit the game?")
                    .SetConfirmText("Confirm")
                    .SetOnClickDelegate(this);
            }
        }

        if (Input.GetKeyDown (KeyCode.Menu)) ShowOptions ();
    }

    // Use this for initialization
    void Start () {

        // Alpha drops to zero at once and starts rising after 1.5 seconds.
        FadeInMessage (fadeMessageDelay);

        //Menu not ready to click, but allow other logical things to complete
        Invoke("UnblockUI", 1);

        // The menu canvas is rendered in world space from the first frame.
        menuUICanvas.renderMode = RenderMode.WorldSpace;
    }

    public void UnblockUI()
    {
        blockMenuUI = false;

        //if a special flag is on, automatically open up the Charousel for game continue
        //this might've been triggered earlier, but the charousel open method waits for unblocking
        if (straightToCharousel)
            instance.ShowCharousel();
    }

    public void StartGame () {
        // Ignored while input is blocked or while the camera reports falling at the menu.
        // Otherwise it blocks input and hides this menu before passing itself to
        // GameController.StartGame.
        if (blockMenuUI || CameraFollow.fallingAtMenu) return;
        blockMenuUI = true;
        gameObject.SetActive(false);
        SoundSystem.CancelSoundInvoke();
        gameController.StartGame (this);
    }

    //fade the text slowly into visibility to draw player attention
    void FadeInMessage (float initialDelay)
    {
        // Only the alpha changes; the text keeps its RGB.
        tapToPlayText.color = new Color (tapToPlayText.color.r, tapToPlayText.color.g, tapToPlayText.color.b, 0);
        Invoke ("ContinueFadeInMessage", initialDelay);
    }

    //finish the fading animation until it's fully visible
    void ContinueFadeInMessage ()
    {
        // Each step adds 0.05 alpha every 0.05 s. From zero the text reaches full opacity after 20
        // steps, about one second after the initial delay.
        float fadeAmount = tapToPlayText.color.a + .05f;
        if (fadeAmount >= 1) fadeAmount = 1;
        else Invoke ("ContinueFadeInMessage", .05f);
        tapToPlayText.color = new Color(tapToPlayText.color.r, tapToPlayText.color.g, tapToPlayText.color.b, fadeAmount);
    }

    public void ShowCharousel () {
        // A blocked call is dropped, not queued. UnblockUI repeats it when straightToCharousel is
        // set.
        if (blockMenuUI)
            return;
        blockMenuUI = true;

        DetachGameUI ();

        //performs transition and movement overhead
        Charousel.Show ();
        

        //so the game doesn't freeze
        PathfinderAI.instance.StopCheckingStartAnim();

        // The camera follow component is switched off while the carousel is shown.
        CameraFollow.instance.enabled = false;
    }

    //The charousel will call back here when it's fully hidden
    public void CharouselHidden (){
        blockMenuUI = false;
        AttachGameUI ();
    }

    /// <summary>
    /// Puts the game UI canvas back in camera space and parents the clouds to the main camera. With
    /// falling set, the movable canvas is pushed 1000 units up and slides back after two seconds,
    /// while the clouds rise from the lowered position. Without it, the clouds snap to their
    /// resting offset.
    /// </summary>
    private void AttachGameUI (bool falling = false) {
        gameUICanvas.renderMode = RenderMode.ScreenSpaceCamera;
        clouds.parent = Camera.main.transform;
        if (falling) {
            movableGameUICanvas.localPosition += Vector3.up * 1000;
            Invoke ("RevealGameUICanvas", 2);
            clouds.localPosition = cloudLocalPositionInCameraAboveScreen;
            cloudRevealProgress = 0;
            Invoke ("RevealClouds", 0);
        } else {
            clouds.localPosition = cloudLocalPositionInCamera;
        }
    }

    public void DetachGameUI () {
        // World space plus unparented clouds means neither moves with the camera while the
        // carousel is up.
        gameUICanvas.renderMode = RenderMode.WorldSpace;
        clouds.parent = null;
    }
    
    void RevealClouds () {
        // Each step closes 2% of the remaining gap: 0, 0.02, 0.0396 and so on. Progress snaps to 1
        // once it passes 0.99, after about 228 steps spaced one fixedDeltaTime apart.
        cloudRevealProgress += (1 - cloudRevealProgress) * 0.02f;
        if (cloudRevealProgress >= .99f)
            cloudRevealProgress = 1;
        else
            Invoke ("RevealClouds", Time.fixedDeltaTime);
        clouds.localPosition = Vector3.Lerp (cloudLocalPositionInCameraAboveScreen, cloudLocalPositionInCamera, cloudRevealProgress);
    }

    void RevealGameUICanvas () {
        // Each step removes 7% of the height, so 1000 becomes 930, then 864.9. At or below 1 it
        // snaps to 0 and stops, after roughly 95 steps. x and z are forced to 0 on every step.
        float position = movableGameUICanvas.localPosition.y - (movableGameUICanvas.localPosition.y * 0.07f);
        if (position <= 1)
            position = 0;
        else
            Invoke ("RevealGameUICanvas", Time.fixedDeltaTime);
        movableGameUICanvas.localPosition = new Vector3 (0, position, 0);
    }

    public void ShowLeaderboard () {
        SocialSetup.instance.ShowLeaderboardClicked ();
    }

    //for button use
    public void ForceMenuButtonClick () {
        SoundSystem.MenuButtonClick ();
    }

    public void MenuButtonClick () {
        // Plays only when input is unblocked; ForceMenuButtonClick plays regardless.
        if (blockMenuUI) return;
        ForceMenuButtonClick ();
    }

    public void PlayGameStartNoise () {
        if (blockMenuUI) return;
        SoundSystem.StartButtonClick ();
    }

    public void PlayGameEndNoise () {
        if (blockMenuUI) return;
        SoundSystem.EndButtonClick ();
    }

    /// <summary>
    /// Brings the menu back. It reshows this object, plays the falling reveal, delays the
    /// tap-to-play fade by five seconds, counts the game and saves and shows the corner points.
    /// </summary>
    public void Reset () {
        tipGiver.Reset ();
        InGame = false;
        gameObject.SetActive (true);
        AttachGameUI (true);
        FadeInMessage (5f);
        ControlRating.CountGame ();
        Settings.UpdateCornerScore ();

        // The carousel opens here only if blockMenuUI is already clear, because ShowCharousel
        // drops the call otherwise.
        if (straightToCharousel)
            ShowCharousel ();
    }

    public void RestorePurchases () {
        MessageSystem.Create ()
            .SetSingle ()
            .SetTitle ("Purchases")
            .SetBodyText ("Nothing to Restore")
            .SetTitleWidth (158);
    }

    public void CaptureShareImage (bool newScore = false, int score = 0) {

        this.HighScoreShare.Capture (newScore, score);
    }

    /// <summary>
    /// With menu true, the text quotes only the saved high score. Otherwise it also quotes the
    /// current score from GameController. Both append Settings.ShareURL and pass the flag on.
    /// </summary>
    public void Share (bool menu) {
        if (menu)
            this.HighScoreShare.ShareScreenshotWithText ("My high score in #LittleSurvivors is " + Settings.HighScore + ". Can you beat that?\n\n" + Settings.ShareURL, menu);
        else {
            print ("Score was :" + gameController.GetScore ());
            this.HighScoreShare.ShareScreenshotWithText ("I just got " + gameController.GetScore () + " in #LittleSurvivors. My best is " + Settings.HighScore + ". Can you beat that?\n\n" + Settings.ShareURL, menu);
        }
    }

    public void OpenAppStore () {
        Application.OpenURL ("https://play.google.com/store/apps/dev?id=0000000000000000000");
    }

    public void HideObject (GameObject continueButtons) {
        continueButtons.SetActive (false);
    }

    public void ShowObject (GameObject resetButtons) {
        resetButtons.SetActive (true);
    }

    /// <summary>
    /// Read by UnblockUI and Reset to open the carousel automatically.
    /// </summary>
    public void SetStraightToCharousel () {
        straightToCharousel = true;
    }

    /// <summary>
    /// Clearing MessageSystem.showing lets new message frames be created again, and rating pop-ups
    /// are allowed again.
    /// </summary>
    public void HideOptions () {

        optionsPageOpen = false;
        MessageSystem.showing = false;
        ControlRating.canPopUp = true;
        ControlOptionsPage.instance.Hide ();
    }

    /// <summary>
    /// Ignored while input is blocked. Marking a message as showing makes MessageSystem.Create
    /// refuse other messages, except forced ones, while the page is open.
    /// </summary>
    public void ShowOptions () {
        if (blockMenuUI)
            return;

        optionsPageOpen = true;
        MessageSystem.showing = true;
        ControlRating.canPopUp = false;
        optionsPage.SetActive (true);
        ControlOptionsPage.instance.Show ();
    }

    public void PauseGame () {
        // Toggles between stopped (scale 0) and normal speed (1). Any positive scale counts as
        // running.
        if (Time.timeScale > 0)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// The confirm button of the quit prompt raised in Update lands here.
    /// </summary>
    public void OnClick()
    {
        Application.Quit();
    }
}
