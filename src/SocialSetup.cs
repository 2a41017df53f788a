/*
 * Connects leaderboards to Google Play Games. The first instance survives scene loads and
 * activates the platform; later copies destroy themselves. When the player is signed in, the high
 * score can be posted and the leaderboard shown. Otherwise a prompt asks for sign-in, and
 * confirming it reaches OnClick, which logs in with the postScore choice saved earlier.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.UI;

public class SocialSetup : MonoBehaviour, OnClickable {

	private string activeLeaderboardID;
	private bool postScoreOnLogin = true;

	public static SocialSetup instance;
	public static bool initialSetupComplete = false;

	void Awake() {
		// A second copy is destroyed before it can reconfigure the platform.
		if (instance != null) {
			Destroy (gameObject);
			return;
		}
		instance = this;

        DontDestroyOnLoad(gameObject);

		activeLeaderboardID = Settings.PlayServicesLeaderboard;
		
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
    }

    public void OnClick () {
        Login (postScoreOnLogin);
    }

	public void Login(bool postScore)
	{
		// Authentication is asynchronous; the lambda runs once the result is known.
		Social.Active.localUser.Authenticate((bool success) =>{
			if(success) {
				DebugConsole.Log ("Login Sucess");
                if (postScore)
                    AddScoreToLeaderBoard();
				ShowLeaderboardUI();
			}
			else {
				DebugConsole.Log ("Login failed");

                var platform = string.Empty;
                platform = "Play Games";

                MessageSystem.Create(true)
                    .SetSingle()
                    .SetTitle("Uh Oh...")
                    .SetBodyText("We couldn't sign you in to check leaderboards.\nMake sure you're connected to the internet and have a " + platform + " account enabled in your device settings.");
            }
		});
	}
    
    public void ShowLeaderboardClicked(bool postScore = true) {

        if (MenuControl.blockMenuUI)
            return;

        var platform = string.Empty;
        platform = "Google Play Games";

        if (Social.Active.localUser.authenticated)
        {
            if (postScore)
                AddScoreToLeaderBoard();
            ShowLeaderboardUI();
            return;
        }

        // Saved so that OnClick, run when the prompt is confirmed, posts or skips the score as
        // requested here.
        postScoreOnLogin = postScore;
        MessageSystem.Create (true)
            .SetDouble ()
            .SetBodyText("In order to use leaderboards, you will need to login to a " + platform + " account.\n\nDo you wish to continue?"
                )
            .SetConfirmText("Continue")
            .SetOnClickDelegate(this);
    }    

	public void ShowLeaderboardUI()
	{
        // Does nothing while menu input is blocked, including right after a successful login.
        if (MenuControl.blockMenuUI)
            return;

        DebugConsole.Log("ShowLeaderBoardUI Called");
        PlayGamesPlatform.Instance.ShowLeaderboardUI(activeLeaderboardID);
    }

    public void AddScoreToLeaderBoard ()
    {
        if (Social.Active.localUser.authenticated)
        {
            // Posts the saved high score, not the last run's score.
            long highscore = Settings.HighScore;

            Social.Active.ReportScore(highscore, activeLeaderboardID, (bool success) =>
            {
                //Score Updated
                if (success) { DebugConsole.Log("Update Score Success"); }
                else { DebugConsole.Log("Update Score Fail"); }
            });
        }
    }
}
