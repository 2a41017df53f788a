/*
 * Loads and shows a rewarded video ad through the Google Mobile Ads API, and pays out the reward
 * through the game controller. Start makes the first load request, and the closed event makes the
 * next one, so a fresh video is requested after each viewing. PlayVideo shows the ad only when it
 * reports loaded, and it re-enables this component so Update can watch for the flag that the
 * rewarded event sets. Update then waits until no message is showing before it opens a success
 * popup. That popup gets this component as its close delegate, and OnClick grants the reward.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using GoogleMobileAds.Api;

public class AdMobAdControl : MonoBehaviour, OnClickable
{
	/// <summary>
	/// When set, RequestRewardBasedVideo uses the fixed dummy unit IDs below in place of the real
	/// ones for the running platform.
	/// </summary>
	public bool dummyAds;

	private static GameController gameController;
    private BannerView bannerView;
    /// <summary>
    /// Static so that the static PlayVideo can reach the ad without holding a reference to this
    /// component.
    /// </summary>
    public static RewardBasedVideoAd rewardBasedVideo;
    private float screenWidth;
    public int maxContinues = 1;
    public int closeThreshold = 10;
    [UnityEngine.Range(0f, 100f)]
    public float continueChance = 30f;
    private string AndroidBannerID = string.Empty;
    private string iOSBannerID = string.Empty;
    private static string AndroidDummyBannerID = "ca-app-pub-3940256099942544/6300978111";
    private static string iOSDummyBannerID = "ca-app-pub-3940256099942544/2934735716";
    private string AndroidRewardedID = "YOUR_ANDROID_REWARDED_AD_UNIT_ID";
    private string iOSRewardedID = "YOUR_IOS_REWARDED_AD_UNIT_ID";
    private static string AndroidDummyRewardedID = "ca-app-pub-3940256099942544/5224354917";
    private static string iOSDummyRewardedID = "ca-app-pub-3940256099942544/4411468910";

    /// <summary>
    /// Keeps the handlers from being subscribed again on each reload. Without it, every close would
    /// add another copy of each handler, and one close would then start several load requests.
    /// </summary>
    private bool rewardBasedEventHandlersSet;

    private bool canShowBanner;
    /// <summary>
    /// Passes the reward from the rewarded event handler to Update, which creates the popup in the
    /// frame loop.
    /// </summary>
    private bool giveReward;

    public static AdMobAdControl instance;

	private void Awake()
	{
		// The static PlayVideo calls back into this instance.
		instance = this;
		gameController = MenuControl.gameController;
	}

    void Start()
    {
        screenWidth = Screen.width;

		DebugConsole.Log("In Start method");
        
        RequestRewardBasedVideo();
    }

    private void Update()
    {
        // Waits until no other message is open, so the success popup never stacks on another one.
        if (giveReward == true && MessageSystem.showing == false)
        {
            giveReward = false;
            // Stops Update from running until PlayVideo re-enables it for the next viewing.
            enabled = false;
            print("In video rewarded");
            print("about to create the popup");

            MessageSystem.Create(false).SetSingle().SetTitle("Success!").SetOnCloseDelegate(this)
                .SetBodyText("Thank you for watching.\n\nEnjoy your " + Settings.videoReward + " " + PathfinderAI.instance.GetCharacter().currencyNamePlural + " as a reward!");
        }
    }

    public void OnClick()
    {
        print("Rewarding video");

        gameController.RewardVideoWatched();
    }

    public void Reset()
    {
    }

    private void RequestRewardBasedVideo()
    {
        string adUnitId;
        // In the editor, a placeholder unit ID is used.
        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            adUnitId = "unused";
            DebugConsole.Log("platform was editor");
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            if (dummyAds)
			{
                adUnitId = AndroidDummyRewardedID;
				DebugConsole.Log("dummy");
			}   
			else
			{
                adUnitId = AndroidRewardedID;
				DebugConsole.Log("real");
			}
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            DebugConsole.Log("ios");
            if (dummyAds)
            {
                adUnitId = iOSDummyRewardedID;
                DebugConsole.Log("dummy");
            }
            else
            {
                adUnitId = iOSRewardedID;
                DebugConsole.Log("real");
            }
        }
        else
        {
            adUnitId = "unexpected_platform";
        }

        rewardBasedVideo = RewardBasedVideoAd.Instance;

        if (rewardBasedVideo == null)
        {
            DebugConsole.Log("Rewarded Video was null");
        }
        else
        {
            DebugConsole.Log("Rewarded Video wasn't null");
        }

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();

        // Load the rewarded video ad.
        rewardBasedVideo.LoadAd(request, adUnitId);

        // Each reload goes through this method, but the handlers are attached only on the first
        // pass.
        if (!rewardBasedEventHandlersSet)
        {
            rewardBasedVideo.OnAdFailedToLoad += HandleRewardBasedVideoFailedToLoad;
            rewardBasedVideo.OnAdOpening += HandleRewardBasedVideoOpened;
            rewardBasedVideo.OnAdRewarded += HandleRewardBasedVideoRewarded;
            rewardBasedVideo.OnAdClosed += HandleRewardBasedVideoClosed;

            rewardBasedEventHandlersSet = true;
        }
    }

    public static void PlayVideo()
    {
        if (rewardBasedVideo == null)
        {
			DebugConsole.Log("video null");

			// With no ad object, this call only requests one; the caller has to call again once it
			// has loaded.
			instance.RequestRewardBasedVideo();
		}
        else if (rewardBasedVideo.IsLoaded())
        {
			DebugConsole.Log("Video was loaded, now showing");

			// Re-enables Update so it can pick up giveReward after the video.
			instance.enabled = true;
			rewardBasedVideo.Show();

		}
        else
        {
			// Nothing is queued here, so a later call must retry.
			DebugConsole.Log("Video wasn't loaded");
		}
    }

    private void HandleRewardBasedVideoFailedToLoad(object sender, EventArgs args)
    {
    }

    private void HandleRewardBasedVideoOpened(object sender, EventArgs args)
    {
    }

    private void HandleRewardBasedVideoRewarded(object sender, Reward args)
    {
        giveReward = true;
    }

    private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
    {
        print("Video closed");
        // Reloads at once, so the next PlayVideo can find an ad ready.
        RequestRewardBasedVideo();

    }
}
