/*
 * Drives the game with scripted commands through Game.Do (press, key, tap, hold, wait) and checks
 * the shown screen text, the log, PlayerPrefs and engine globals for the menu-side features:
 * settings, options and quit, messages, tips, the tutorial, rating, rewarded video, purchases,
 * leaderboard, share, links, pause, the frame-time label and debug aids. Each test opens with
 * Game.ToMenu or Game.Launch and a number that fixes the random rolls its assertions count on,
 * while keepData: true carries saved values into a relaunch. MenuSteps supplies the shared steps:
 * tapping the first shown outline, running to the death screen, naming the active offer panels,
 * matching whole log lines and reading a tile's turn. Each test ends by asserting
 * Player.Exceptions is empty, so an exception raised inside the game fails the test even when
 * every visible check passes.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// Jobs 18 to 32 of jobs.md: settings, options, messages, tips, tutorial, rating, the services and the developer aids.
public class MenuJobsTests
{
    [Fact]
    public void Settings_SoundAndBatterySaver_ToggleAndSave_DeleteDataClears()
    {
        Game.ToMenu(1);
        Game.Do("press Options", "wait 0.5", "press Sound");
        Assert.Contains("text: Muted\n", Game.Screen());
        Assert.Equal(0f, AudioListener.volume);
        // The saved flag is the opposite of the sound state: muting stores SoundOn as 1, and the
        // second Sound press further down restores volume 1 and stores 0.
        Assert.Equal(1, PlayerPrefs.GetInt("SoundOn"));

        // The saver asks first; Cancel leaves it off.
        Game.Do("press BatterySaver", "wait 0.3");
        Assert.Contains("text: Caution\n", Game.Screen());
        Game.Do("press Cancel", "wait 0.5");
        Assert.Contains("text: Saver Off\n", Game.Screen());
        // 40 is the frame rate with the saver off; confirming the caution drops it to 20 and saves
        // SaveBattery as 1.
        Assert.Equal(40, Application.targetFrameRate);
        Game.Do("press BatterySaver", "wait 0.3", "press Confirm", "wait 0.5");
        Assert.Contains("text: Saving Battery\n", Game.Screen());
        Assert.Equal(20, Application.targetFrameRate);
        Assert.Equal(1, PlayerPrefs.GetInt("SaveBattery"));
        // Turning it off asks nothing.
        Game.Do("press BatterySaver", "wait 0.3");
        Assert.DoesNotContain("Caution", Game.Screen());
        // A single press, with no confirmation, restores 40 and stores 0.
        Assert.Equal(40, Application.targetFrameRate);
        Assert.Equal(0, PlayerPrefs.GetInt("SaveBattery"));

        Game.Do("press Sound");
        Assert.Equal(1f, AudioListener.volume);
        Assert.Equal(0, PlayerPrefs.GetInt("SoundOn"));
        Game.Do("press DeleteData");
        // The file is read straight from disk, so this checks that DeleteData wrote an empty prefs
        // file and not only cleared values in memory.
        Assert.Equal("", File.ReadAllText(Path.Combine(Game.Data, "playerprefs.txt")));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void OptionsAndQuit_OptionsOrMenuKeyOpens_CloseOrEscapeCloses_EscapeElsewhereQuits()
    {
        Game.ToMenu(1);
        // Refused while the menu is blocked (the carousel is open).
        Game.Do("press Characters", "wait 3", "key Menu", "wait 0.5");
        Assert.DoesNotContain("text: Options\n", Game.Screen());
        Game.Do("press Back", "wait 3", "press Options", "wait 0.5");
        Assert.Contains("text: Options\n", Game.Screen());
        Game.Do("press CloseOptions", "wait 0.5");
        Assert.DoesNotContain("text: Options\n", Game.Screen());

        Game.Do("key Menu", "wait 0.5");
        Assert.Contains("text: Options\n", Game.Screen());
        // Escape with Options open must close only Options; the next assertions make sure the same
        // press did not also raise the Quit prompt.
        Game.Do("key Escape", "wait 0.5");
        string closed = Game.Screen();
        Assert.DoesNotContain("text: Options\n", closed);
        Assert.DoesNotContain("Quit?", closed);

        // With nothing open, Escape asks to quit instead.
        Game.Do("key Escape", "wait 0.5");
        Assert.Contains("text: Quit?\n", Game.Screen());
        // Nothing quits until Confirm, and the log line shows the request went through
        // Application.Quit.
        Assert.False(Player.QuitRequested);
        Game.Do("press Confirm");
        Assert.True(Player.QuitRequested);
        Assert.Contains("Application.Quit", Game.Log.ToString());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Messages_DoubleCancelCloses_TripleSecondCallsSecond_SingleCloseCallsCloseDelegate()
    {
        Game.ToMenu(1);
        // Escape then Cancel walks the two-button message's cancel path, which must close it
        // without requesting a quit.
        Game.Do("key Escape", "wait 0.5", "press Cancel", "wait 0.5");
        Assert.DoesNotContain("Quit?", Game.Screen());
        Assert.False(Player.QuitRequested);

        Game.Do("press Characters", "wait 3", "press NewSurvivor", "wait 0.5");
        string triple = Game.Screen();
        // Starting with 0 Fish, the new-survivor press opens a three-button message.
        Assert.Contains("text: Whoops\ntext: You need 50 Fish to unlock a new survivor.\ntext: Purchase More\ntext: Free Fish\ntext: Cancel\n", triple);
        // The button names appear in the same order as the labels above, so pressing Second below
        // presses Free Fish.
        Assert.Contains(", Confirm, Second, Cancel\n", triple);
        // Second plays the loaded video; its single "Success!" frame credits on close.
        Game.Do("press Second", "wait 0.5");
        Assert.Contains("Video was loaded, now showing", Game.Log.ToString());
        Assert.DoesNotContain("Whoops", Game.Screen());
        Assert.Contains("text: Success!\n", Game.Screen());
        // The reward is held back while Success! shows: Points stay 0 and become 20 only once OK
        // closes the frame.
        Assert.Equal(0, Settings.Points);
        Game.Do("press OK", "wait 1");
        Assert.DoesNotContain("Success!", Game.Screen());
        Assert.Equal(20, Settings.Points);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Tips_AfterFirstLaunch_FivePercentRollShowsRandomTipTwoSecondsLater()
    {
        // Seed 58 rolls under 5 on its second launch; the first launch never rolls.
        Game.ToMenu(58);
        Assert.DoesNotContain("text: Tip\n", Game.Screen());
        Game.Launch(58, keepData: true);
        // The two waits bracket the tip's appearance: none 2.4 s after Continue, shown by 2.7 s.
        Game.Do("press PlayButton", "wait 1.5", "press ContinueButton", "wait 2.4");
        Assert.DoesNotContain("text: Tip\n", Game.Screen());
        Game.Do("wait 0.3");
        Assert.Contains("text: Tip\ntext: Weather pickups change the world for ten seconds.\ntext: OK\n", Game.Screen());
        Assert.Empty(Player.Exceptions);
    }

    static int PlacePrompts()
    {
        // Counts every prompt line in the log so far, so callers compare counts taken before and
        // after a step.
        return Game.Log.ToString().Split('\n').Count(l => l.StartsWith("Show place prompt"));
    }

    [Fact]
    public void Tutorial_PlacementTipRepeatsUntilPlaced_RotationTipAfterFourPlacements_TapDismisses()
    {
        const string place = "text: Tap an outline to place your tile\n", turn = "text: Tap a tile to turn it\n";
        Game.ToMenu(1);
        // The placement tip appears between 0.9 s and 1.1 s after TapToPlay.
        Game.Do("press TapToPlay", "wait 0.9");
        Assert.DoesNotContain(place, Game.Screen());
        Game.Do("wait 0.2");
        Assert.Contains(place, Game.Screen());
        // The tip sits over cell (0, 1), where the first tap below places a tile.
        Assert.Equal(new Vector3(0f, 0f, 1f), TutorialManager.instance.placementTip.transform.position);
        Game.Do("press PlacementTip");
        Assert.DoesNotContain(place, Game.Screen());
        // Dismissing it does not end the repeats while nothing is placed; it shows again within
        // 2.75 s.
        Game.Do("wait 2.75");
        Assert.Contains(place, Game.Screen());

        // Three placements bring no rotation tip; the fourth, at (0, 4), does, and that tip stands
        // over the new tile.
        Game.Do("tap 0 1", "wait 0.2", "tap 0 2", "wait 0.2", "tap 0 3", "wait 0.2");
        Assert.DoesNotContain(place, Game.Screen());
        Assert.DoesNotContain(turn, Game.Screen());
        Game.Do("tap 0 4", "wait 0.3");
        Assert.Contains(turn, Game.Screen());
        Assert.Equal(new Vector3(0f, 0f, 4f), TutorialManager.instance.rotationTip.transform.position);
        // Tapping that tile turns it, and the tip is gone within 3 s.
        Game.Do("tap 0 4", "wait 3");
        Assert.DoesNotContain(turn, Game.Screen());
        // The placement tip's repeats ended with the first placement.
        Assert.Equal(2, PlacePrompts());

        // Repeating again while waiting at a dead end, they end when the character goes down with its tile.
        Game.StartRun();
        // The second tap on (0, 2) turns the tile just placed there, leaving the character waiting
        // at a dead end.
        Game.Do("tap 0 1", "tap 0 2", "tap 0 2", "wait 6");
        Assert.Contains(place, Game.Screen());
        Game.WaitFor(() => !GameControl.instance.gameActive);
        // Snapshot taken at game over; the 11 s of waiting and the new run that follow must add no
        // prompt lines.
        int shown = PlacePrompts();
        Game.Do("wait 4", "press PlayAgain", "wait 7");
        Assert.Equal(shown, PlacePrompts());
        Assert.DoesNotContain(place, Game.Screen());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Rating_RateAsksOverOptions_RateUsOpensStorePageAndStopsAsking()
    {
        // The launch counts are in MenuRulesTests; here the options page's Rate asks at once.
        Game.ToMenu(1);
        // The options page's Rate asks at once, without a launch count.
        Game.Do("press Options", "wait 0.5", "press Rate", "wait 0.5");
        Assert.Contains("text: Rating\ntext: Are you enjoying yourself?\ntext: Cancel\ntext: Rate Us\n", Game.Screen());
        // Confirm is the Rate Us button; it stores DontAskRating as 1 and sets
        // ControlRating.Rated.
        Game.Do("press Confirm", "wait 0.5");
        Assert.DoesNotContain("Rating", Game.Screen());
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.game", Game.Log.ToString());
        Assert.True(ControlRating.Rated);
        Assert.Equal(1, PlayerPrefs.GetInt("DontAskRating"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void RewardedVideo_FreeCurrencyOnDeathScreen_SuccessThenCloseCredits20()
    {
        // A first run saves a best of 1; the relaunch's run (seed 1) ties it and rolls the video panel.
        Game.ToMenu(1);
        MenuSteps.RunToDeath();
        Game.ToMenu(1, keepData: true);
        MenuSteps.RunToDeath();
        // Before the reward the total is 1 Fish, and it stays 1 while Success! shows.
        Assert.Equal("RewardedVideoPanel", MenuSteps.Panel());
        Assert.Equal(1, Settings.Points);
        Game.Do("press FreeCurrency", "wait 0.5");
        // The doubled backslashes match a literal backslash-n pair in the shown text, not a line
        // break.
        Assert.Contains("text: Success!\ntext: Thank you for watching.\\n\\nEnjoy your 20 Fish as a reward!\n", Game.Screen());
        Assert.Equal(1, Settings.Points);
        Game.Do("press OK", "wait 2");
        // The 20 are credited only after OK: 1 + 20 = 21, saved under Penguin_Points and shown in
        // currencyText.
        Assert.Equal(21, Settings.Points);
        Assert.Equal(21, PlayerPrefs.GetInt("Penguin_Points"));
        Assert.Equal("21", MenuControl.instance.currencyText.text);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void BuyCurrency_ProcessingThenUnpaidFails_CompletedPurchaseCredits300()
    {
        Game.ToMenu(1);
        Game.Do("press BuyCurrency");
        // Processing... shows immediately; within 0.5 s it gives way to a failure message and no
        // Fish are credited.
        Assert.Contains("text: Processing...\n", Game.Screen());
        Game.Do("wait 0.5");
        Assert.Contains("text: Error\ntext: Purchase failed.", Game.Screen());
        Assert.DoesNotContain("Processing...", Game.Screen());
        Assert.Equal(0, Settings.Points);
        Game.Do("press OK", "wait 0.5");

        // A product the game does not sell credits nothing.
        Purchaser.instance.ProcessPurchase(new PurchaseEventArgs(new Product("large_currency")));
        Game.Do("wait 0.3");
        Assert.Contains("text: Error\n", Game.Screen());
        Assert.Equal(0, Settings.Points);
        Game.Do("press OK", "wait 0.5");

        // The sold product credits 300 from 0, which is then saved and displayed.
        Purchaser.instance.ProcessPurchase(new PurchaseEventArgs(new Product("small_currency")));
        Game.Do("wait 2");
        Assert.Contains("text: Success\ntext: Purchase complete.\\n\\nEnjoy your extra Fish!\n", Game.Screen());
        Assert.Equal(300, Settings.Points);
        Assert.Equal(300, PlayerPrefs.GetInt("Penguin_Points"));
        Assert.Equal("300", MenuControl.instance.currencyText.text);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void RestorePurchases_ShowsNothingToRestore()
    {
        Game.ToMenu(1);
        Game.Do("press RestorePurchases", "wait 0.5");
        Assert.Contains("text: Purchases\ntext: Nothing to Restore\ntext: OK\n", Game.Screen());
        Game.Do("press OK", "wait 0.5");
        Assert.DoesNotContain("Nothing to Restore", Game.Screen());
        // Checks the message system's own flag as well, so the message is closed in state and not
        // merely hidden on screen.
        Assert.False(MessageSystem.showing);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Leaderboard_SignedOutAsksToLogIn_ContinuePostsBestAndShows_SignedInAtOnce()
    {
        const string board = "Leaderboard YOUR_PLAY_SERVICES_LEADERBOARD_ID: best score 1";
        Game.ToMenu(1);
        MenuSteps.RunToDeath();
        Game.ToMenu(1, keepData: true);
        // The first question is cancelled and the second press asks again, so a cancelled sign-in
        // is not remembered.
        Game.Do("press Leaderboard", "wait 0.3", "press Cancel", "wait 0.5", "press Leaderboard", "wait 0.3");
        Assert.Contains("text: In order to use leaderboards, you will need to login to a Google Play Games account.", Game.Screen());
        Assert.DoesNotContain(board, Game.Log.ToString());
        Game.Do("press Confirm", "wait 0.5");
        Assert.DoesNotContain("In order to use leaderboards", Game.Screen());
        Assert.Contains("Login Sucess", Game.Log.ToString());
        // Signing in posts the best score and shows the board exactly once; LogLines matches whole
        // lines only.
        Assert.Single(MenuSteps.LogLines(board));

        Game.Do("press Leaderboard", "wait 0.3");
        Assert.DoesNotContain("In order to use leaderboards", Game.Screen());
        // Signed in, a second press skips the question, posting and showing again: two of each.
        Assert.Equal(2, MenuSteps.LogLines("Update Score Success").Length);
        Assert.Equal(2, MenuSteps.LogLines(board).Length);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Share_MenuBestAndDeathScreenNewScore_WriteScreenshotAndShareText()
    {
        Game.ToMenu(1);
        Game.Do("press Share", "wait 1");
        // On a first launch the menu shares a best of 0.
        Assert.Contains("Share text: My high score in #LittleSurvivors is 0. Can you beat that?", Game.Log.ToString());
        Assert.Contains("Share file: bestScreenshot.png", Game.Log.ToString());
        // Compares only the file's first four bytes against a fixed sequence; the picture itself
        // is not checked.
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(Path.Combine(Game.Data, "bestScreenshot.png")).Take(4));

        MenuSteps.RunToDeath();
        // The run's 1 m is a new best, so the death screen offers Share.
        Assert.Equal("SharePanel", MenuSteps.Panel());
        Game.Do("press ShareScore", "wait 1");
        Assert.Contains("Share text: I just got 1 in #LittleSurvivors. My best is 1. Can you beat that?", Game.Log.ToString());
        Assert.Contains("Share file: newScoreScreenshot.png", Game.Log.ToString());
        Assert.True(File.Exists(Path.Combine(Game.Data, "newScoreScreenshot.png")));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Links_LikeOpensAppLinkThenWebPageAndRemembers_MoreGamesOpensStore()
    {
        Game.ToMenu(1);
        Game.Do("press MoreGames");
        // More Games opens its store page at once, with no delay.
        Assert.Contains("OpenURL: https://play.google.com/store/apps/dev?id=0000000000000000000", Game.Log.ToString());
        Game.Do("press Options", "wait 0.5", "press Like", "wait 0.5");
        Assert.Contains("OpenURL: fb://page/000000000000000", Game.Log.ToString());
        // Like first opens only the app link, and LikedFacebook is already saved as 1.
        Assert.DoesNotContain("facebook.com", Game.Log.ToString());
        Assert.Equal(1, PlayerPrefs.GetInt("LikedFacebook"));
        Game.Do("wait 0.6");
        // The web page opens only after a further wait; 0.6 s is enough.
        Assert.Contains("OpenURL: https://www.facebook.com/Belrovik/", Game.Log.ToString());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Pause_StopsGameTime_SecondPressResumes()
    {
        Game.ToMenu(1);
        Game.Do("press TapToPlay", "wait 1", "tap 0 1", "press Pause");
        // Position and game time are taken after Pause; one real second later neither has moved
        // and timeScale is 0.
        Vector3 at = PathfinderAI.instance.transform.position;
        float time = Time.time;
        Game.Do("wait 1");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(time, Time.time);
        Assert.Equal(at, PathfinderAI.instance.transform.position);
        Game.Do("press Pause", "wait 1");
        Assert.Equal(1f, Time.timeScale);
        // Resumed, the character covers more than 0.3 along z in one second.
        Assert.True(PathfinderAI.instance.transform.position.z > at.z + 0.3f);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void FPS_LabelShowsAveragedFrameTime()
    {
        Game.ToMenu(1);
        // At rest the label shows 16.7 ms, that is 60 fps.
        Assert.Contains("label: 16.7 ms (60 fps)\n", Game.Screen());
        // Paused frames last 0 s, so the average falls; it climbs back after.
        Game.Do("press TapToPlay", "wait 1", "press Pause", "wait 1");
        Assert.Contains("label: 0.0 ms (33389 fps)\n", Game.Screen());
        Game.Do("press Pause", "wait 0.5");
        // Half a second after resuming it reads 16.0 ms, still below 16.7 while paused frames stay
        // in the average.
        Assert.Contains("label: 16.0 ms (63 fps)\n", Game.Screen());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void DebugAids_WASDWalkTheCharacter_TestTrackFixedTilesAllUnlockedWeatherAtFiveSeconds()
    {
        Game.Launch(1);
        // The flag is set after launch but before Play, so the run that follows uses the test
        // track.
        Settings.usingTestTrack = true;
        Game.Do("press PlayButton", "wait 1.5", "press ContinueButton", "wait 3");
        Assert.Empty(Charousel.instance.GetLockedCharacters());
        Transform character = PathfinderAI.instance.transform;
        Game.Do("hold W 0.25");
        // A quarter second of W moves the character 0.25 along z; A then moves it 0.25 west and
        // turns it to 270 degrees.
        Assert.Equal(0.25f, character.position.z, 3);
        Game.Do("hold A 0.25");
        Assert.Equal(-0.25f, character.position.x, 3);
        Assert.Equal(270f, character.eulerAngles.y, 3);
        Game.Do("hold D 0.25", "hold S 0.25");
        Assert.Equal(0f, character.position.x, 3);
        Assert.Equal(0f, character.position.z, 3);
        // D then S bring it back to the origin; the facing follows the last key, S, at 180
        // degrees.
        Assert.Equal(180f, character.eulerAngles.y, 3);

        // The start tile is always turned east-west; after the five straights come a corner at 90
        // degrees and a straight at 270, whatever the seed.
        Game.Do("press TapToPlay", "wait 1");
        Assert.Equal(90f, MenuSteps.Turn(PrefabHolder.GetStartBlock().GetGameObject()), 3);
        for (int i = 0; i < 5; i++)
        {
            MenuSteps.TapOutline();
        }
        // The held block is the next one to be placed, so its name and turn reveal the fixed
        // sequence.
        GameObject held = PrefabHolder.instance.GetBlockHeldObject();
        Assert.StartsWith("Corner_", held.name);
        Assert.Equal(90f, MenuSteps.Turn(held), 3);
        MenuSteps.TapOutline();
        held = PrefabHolder.instance.GetBlockHeldObject();
        Assert.StartsWith("Straight_", held.name);
        Assert.Equal(270f, MenuSteps.Turn(held), 3);

        Game.Do("wait 2.5");
        Assert.DoesNotContain("Activating", Game.Log.ToString());
        Game.Do("wait 0.5");
        // Counting the waits since TapToPlay: 1 + 6 × 0.2 + 2.5 = 4.7 s with no weather, and 5.2 s
        // with exactly one frost line.
        Assert.Single(MenuSteps.LogLines("Activating frost"));

        // The fixed rolls and turns start again once used up, past sixty tiles in the next run.
        Game.WaitFor(() => !GameControl.instance.gameActive);
        Game.Do("wait 3", "press PlayAgain", "wait 2.5", "press TapToPlay", "wait 1");
        // Up to 80 taps, stopping once 67 start blocks are placed.
        for (int i = 0; i < 80 && PrefabHolder.startBlocksPlaced < 67; i++)
        {
            // The free side nearest the character, so the tiles stay in view.
            Vector3 me = character.position;
            // Excludes the outline on the character's own cell (within 0.5 at ground height), then
            // takes the nearest; First throws if none is left.
            GameObject outline = new[] { PrefabHolder.northOutline, PrefabHolder.southOutline, PrefabHolder.westOutline, PrefabHolder.eastOutline }
                .Where(o => o.activeSelf && Vector3.Distance(o.transform.position, new Vector3(me.x, 0f, me.z)) > 0.5f)
                .OrderBy(o => Vector3.Distance(o.transform.position, me)).First();
            // Outline positions are rounded to whole grid cells for the tap command.
            Game.Do("tap " + Mathf.RoundToInt(outline.transform.position.x) + " " + Mathf.RoundToInt(outline.transform.position.z));
        }
        Assert.Equal(67, PrefabHolder.startBlocksPlaced);
        Assert.Empty(Player.Exceptions);
    }
}

// Steps the menu tests share.
internal static class MenuSteps
{
    // Taps the first shown outline (north, south, west, east).
    public static void TapOutline()
    {
        // Checks north, south, west, east in that order; First throws if no outline is active.
        GameObject outline = new[] { PrefabHolder.northOutline, PrefabHolder.southOutline, PrefabHolder.westOutline, PrefabHolder.eastOutline }
            .First(o => o.activeSelf);
        Game.Do("tap " + Mathf.RoundToInt(outline.transform.position.x) + " " + Mathf.RoundToInt(outline.transform.position.z), "wait 0.2");
    }

    // From the menu: a run that places one tile on the start tile's open side, walks it off the far
    // edge (1 m) and reaches the death screen; duringRun acts just after the placement.
    public static void RunToDeath(System.Action duringRun = null)
    {
        Game.Do("press TapToPlay", "wait 1");
        TapOutline();
        // duringRun may be null, in which case the step is skipped.
        duringRun?.Invoke();
        // The 6.5 s covers walking off the placed tile, falling and the death screen appearing.
        Game.Do("wait 6.5");
    }

    // The death screen's shown offer panels.
    public static string Panel()
    {
        string[] panels = { "SharePanel", "NewCharPanel", "RateUsPanel", "RewardedVideoPanel", "BuyMorePanel", "LikeUsPanel" };
        // Joins the names of the active panels with commas, giving an empty string if none is
        // active, so comparing the result with a single name also checks that only that panel is
        // shown.
        return string.Join(",", panels.Where(p => Player.SceneObjects().Any(g => g.name == p && g.activeInHierarchy)));
    }

    public static string[] LogLines(string line)
    {
        // Trims a trailing carriage return and then needs an exact match, unlike the prefix count
        // in PlacePrompts.
        return Game.Log.ToString().Split('\n').Where(l => l.TrimEnd('\r') == line).ToArray();
    }

    // A tile's turn: the y angle of its mesh child.
    public static float Turn(GameObject tile)
    {
        // Takes the first MeshRenderer found on the tile or its children and reads its local y
        // angle.
        return tile.GetComponentInChildren<MeshRenderer>().transform.localEulerAngles.y;
    }
}
