using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The rules the menu jobs rest on: the death screen's offer, the rating counts, one message at a
// time, and the settings' saved values.
public class MenuRulesTests
{
    static void BuySmallCurrency()
    {
        Purchaser.instance.ProcessPurchase(new PurchaseEventArgs(new Product("small_currency")));
    }

    [Fact]
    public void DeathScreenPanel_NewBestShares_NewlyAffordableCharacterAlwaysOffered_AffordableBeforeOnlyByChance()
    {
        // Each launch's run scores 1 m; the first sets the best.
        Game.ToMenu(1);
        MenuSteps.RunToDeath();
        Assert.Equal("SharePanel", MenuSteps.Panel());
        Assert.Contains("text: Score: 1m\ntext: High Score\\n1m\n", Game.Screen());

        // 300 bought during the run: a character became affordable.
        Game.ToMenu(1, keepData: true);
        MenuSteps.RunToDeath(BuySmallCurrency);
        Assert.Equal("NewCharPanel", MenuSteps.Panel());

        // Already affordable before the run: the panel is only rolled for (seed 3 misses it; the
        // third launch is due a rating, which seed 3 misses too).
        Game.ToMenu(3, keepData: true);
        Game.Do("press Cancel", "wait 0.5");
        Assert.True(Settings.Points >= 300);
        MenuSteps.RunToDeath();
        Assert.Equal("RewardedVideoPanel", MenuSteps.Panel());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void DeathScreenPanel_WithoutBestOrCharacter_RollsRateThenVideoThenBuyMoreElseLike()
    {
        Game.ToMenu(1);
        MenuSteps.RunToDeath();
        Assert.Equal("SharePanel", MenuSteps.Panel());

        // Second launch: no rating due, the video roll hits.
        Game.ToMenu(1, keepData: true);
        MenuSteps.RunToDeath();
        Assert.Equal("RewardedVideoPanel", MenuSteps.Panel());
        Assert.Contains("text: Free Fish!\n", Game.Screen());

        // Third launch: a rating is due and its roll hits.
        Game.ToMenu(1, keepData: true);
        Game.Do("press Cancel", "wait 0.5");
        MenuSteps.RunToDeath();
        Assert.Equal("RateUsPanel", MenuSteps.Panel());

        // Seed 7 misses the video and hits buy-more; seed 14 misses both and falls to like.
        Game.ToMenu(7, keepData: true);
        MenuSteps.RunToDeath();
        Assert.Equal("BuyMorePanel", MenuSteps.Panel());
        Assert.Contains("text: Buy more Fish\n", Game.Screen());
        Game.ToMenu(14, keepData: true);
        MenuSteps.RunToDeath();
        Assert.Equal("LikeUsPanel", MenuSteps.Panel());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void ControlRating_AsksEveryThirdLaunch_NeverAgainAfterRateUs()
    {
        bool[] asked = new bool[9];
        for (int launch = 1; launch <= 9; launch++)
        {
            Game.ToMenu(1, keepData: launch > 1);
            asked[launch - 1] = Game.Screen().Contains("text: Rating\n");
            if (launch == 3)
                Game.Do("press Cancel", "wait 0.5");
            if (launch == 6)
                Game.Do("press Confirm", "wait 0.5");
        }
        Assert.Equal(new[] { false, false, true, false, false, true, false, false, false }, asked);
        Assert.Equal(1, PlayerPrefs.GetInt("DontAskRating"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void ControlRating_AsksAtSixthGameOfALaunch()
    {
        // The launch counts as the first game; each Play Again adds one.
        Game.ToMenu(1);
        for (int game = 2; game <= 6; game++)
        {
            Assert.DoesNotContain("text: Rating\n", Game.Screen());
            MenuSteps.RunToDeath();
            Game.Do("press PlayAgain", "wait 2.5");
        }
        Assert.Contains("text: Rating\ntext: Are you enjoying yourself?\n", Game.Screen());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void MessageSystem_OneAtATimeUnlessForced_EscapeClosesTheOpenOne()
    {
        Game.ToMenu(1);
        Game.Do("key Escape", "wait 0.5");
        Assert.Contains("text: Quit?\n", Game.Screen());
        Assert.Null(MessageSystem.Create());
        Assert.Contains("Only one message allowed at a time in this setup, I'm afaid", Game.Log.ToString());
        // A purchase completed meanwhile credits but shows no second message.
        BuySmallCurrency();
        Game.Do("wait 0.5");
        Assert.Equal(300, Settings.Points);
        Assert.DoesNotContain("text: Success\n", Game.Screen());
        // The leaderboard's sign-in question is forced over it.
        Game.Do("press Leaderboard", "wait 0.5");
        string both = Game.Screen();
        Assert.Contains("text: Quit?\n", both);
        Assert.Contains("In order to use leaderboards", both);
        Game.Do("press Cancel", "wait 0.5", "press Cancel", "wait 0.5");
        Assert.DoesNotContain("Quit?", Game.Screen());
        Assert.False(MessageSystem.showing);

        // In a run (the menu's own Escape is off), Escape closes the open message.
        Game.Do("press TapToPlay", "wait 1");
        BuySmallCurrency();
        Game.Do("wait 0.5");
        Assert.Contains("text: Success\n", Game.Screen());
        Game.Do("key Escape", "wait 0.5");
        Assert.DoesNotContain("text: Success\n", Game.Screen());
        Assert.False(MessageSystem.showing);
        Assert.Equal(600, Settings.Points);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Settings_SavedValues_RestoredOnRelaunch_DeleteDataClearsThem()
    {
        Game.ToMenu(1);
        Assert.True(Settings.FirstTime);
        Assert.Equal(1, PlayerPrefs.GetInt("FirstTime"));
        Game.Do("press Options", "wait 0.5", "press Sound", "press BatterySaver", "wait 0.3", "press Confirm", "wait 0.5", "press CloseOptions", "wait 0.5");
        MenuSteps.RunToDeath();
        Assert.Equal(1, PlayerPrefs.GetInt("SoundOn"));
        Assert.Equal(1, PlayerPrefs.GetInt("SaveBattery"));
        Assert.Equal(1, PlayerPrefs.GetInt("WarnedAboutBattery"));
        Assert.Equal(1, PlayerPrefs.GetInt("BestScore"));

        Game.ToMenu(1, keepData: true);
        Assert.False(Settings.FirstTime);
        Assert.False(Settings.SoundOn);
        Assert.Equal(0f, AudioListener.volume);
        Assert.True(Settings.SaveBattery);
        Assert.Equal(20, Application.targetFrameRate);
        Assert.True(Settings.WarnedAboutBattery);
        Assert.Equal(1, Settings.HighScore);
        Game.Do("press Options", "wait 0.5");
        Assert.Contains("text: Muted\ntext: Saving Battery\n", Game.Screen());
        Game.Do("press DeleteData");

        Game.ToMenu(1, keepData: true);
        Assert.True(Settings.FirstTime);
        Assert.True(Settings.SoundOn);
        Assert.Equal(1f, AudioListener.volume);
        Assert.False(Settings.SaveBattery);
        Assert.Equal(40, Application.targetFrameRate);
        Assert.False(Settings.WarnedAboutBattery);
        Assert.Equal(0, Settings.HighScore);
        Assert.Empty(Player.Exceptions);
    }
}
