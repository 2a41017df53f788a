using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules under coins and characters: currency counted and kept per character, the character
// cost, and issue 5's mends 1, 3 and 4.
public class CharacterRulesTests
{
    // One rewarded video from the carousel's "Whoops" message: 20 of the currency.
    static readonly string[] Video = { "press NewSurvivor", "wait 0.4", "press Second", "wait 0.4", "press OK", "wait 1" };

    static string[] Videos(int count)
    {
        return Enumerable.Repeat(Video, count).SelectMany(v => v).ToArray();
    }

    static string Counter()
    {
        return MenuControl.instance.currencyText.text;
    }

    // Every text the counter shows, frame by frame, over the given seconds.
    static List<string> CounterSteps(float seconds)
    {
        var shown = new List<string> { Counter() };
        for (int frame = 0; frame < seconds * 60; frame++)
        {
            Game.Do("wait 0.02");
            if (Counter() != shown.Last())
                shown.Add(Counter());
        }
        return shown;
    }

    [Fact]
    public void Counter_ChangesAboveOne_CountStepByStepToTheSavedTotal()
    {
        Game.ToMenu(1);
        Game.Do("press Characters", "wait 2", "press NewSurvivor", "wait 1", "press Second", "wait 1", "press OK");
        // 20 from the video: one at once, then one a step.
        Assert.Equal(Enumerable.Range(1, 20).Select(n => n.ToString()), CounterSteps(2));
        Assert.Equal(20, Settings.Points);
        Assert.Equal(20, PlayerPrefs.GetInt("Penguin_Points"));

        // Paying 50 of 60: one at once, then a fifteenth of what is left while that is 15 or more.
        Game.Do(Videos(2));
        Game.Do("press NewSurvivor");
        var down = new[] { 59, 56, 53, 51, 49, 47, 45, 43, 41, 39 }.Concat(Enumerable.Range(10, 29).Reverse());
        Assert.Equal(down.Select(n => n.ToString()), CounterSteps(3));
        Assert.Equal(10, Settings.Points);
        Assert.Equal(10, PlayerPrefs.GetInt("Penguin_Points"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Points_KeptPerCharacter_SwitchingShowsThatCharactersTotal()
    {
        Game.ToMenu(1);
        Game.Do("press Characters", "wait 2");
        Game.Do(Video);
        Game.Do("swipe -150", "wait 1", "press Fox", "wait 6");
        Assert.Equal("0", Counter());
        Assert.Equal(0, Settings.Points);

        Game.Do("press Characters", "wait 2", "press NewSurvivor", "wait 1");
        Assert.Contains("text: You need 50 Berries to unlock a new survivor.\n", Game.Screen());
        Game.Do("press Cancel", "wait 1");
        Game.Do(Videos(2));
        Assert.Equal("40", Counter());
        Assert.Equal(40, PlayerPrefs.GetInt("Fox_Points"));
        Assert.Equal(20, PlayerPrefs.GetInt("Penguin_Points"));

        Game.Do("swipe 150", "wait 1", "press Penguin", "wait 6");
        Assert.Equal("20", Counter());
        Assert.Equal(20, Settings.Points);
        Assert.Empty(Player.Exceptions);

        // A relaunch comes back to Pip's 20, and Rusty's button keeps Rusty's 40.
        Game.ToMenu(1, keepData: true);
        Assert.Equal("20", Counter());
        Game.Do("press Characters", "wait 2");
        Assert.Contains("text: 40\n", Game.Screen());
        Assert.Equal(40, PlayerPrefs.GetInt("Fox_Points"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void NewCharacterCost_Is50Plus15PerUnlockedBeyondTwo()
    {
        Game.ToMenu(1);
        Game.Do("press Characters", "wait 2");
        Game.Do(Videos(3));
        Assert.Equal(50, Charousel.GetNewCharacterCost());
        Game.Do("press NewSurvivor", "wait 14");
        Assert.Equal(10, Settings.Points);

        Assert.Equal(65, Charousel.GetNewCharacterCost());
        Game.Do("press NewSurvivor", "wait 1");
        Assert.Contains("text: You need 65 Fish to unlock a new survivor.\n", Game.Screen());
        Game.Do("press Cancel", "wait 1");
        Game.Do(Videos(3));
        Assert.Equal(70, Settings.Points);
        Game.Do("press NewSurvivor", "wait 14");
        Assert.Equal(5, Settings.Points);
        Assert.Equal(1, PlayerPrefs.GetInt("Frog_unlocked"));
        Assert.Equal(1, PlayerPrefs.GetInt("Flamingo_unlocked"));

        Assert.Equal(80, Charousel.GetNewCharacterCost());
        Game.Do("press NewSurvivor", "wait 1");
        Assert.Contains("text: \\n\\n\\nYou've already unlocked every character.\\n\\nCheck again soon for new survivors!\n", Game.Screen());
        Assert.Equal(5, Settings.Points);
        Assert.Empty(Player.Exceptions);
    }

    // Issue 5, mend 1.
    [Fact]
    public void PlayCharacterNoise_ChoosingAndLanding_PlayOneRandomNoiseAtTheCharactersPitch()
    {
        Game.ToMenu(1);
        Game.Do("press Characters", "wait 2", "swipe -150", "wait 1", "press Fox");
        AudioSource[] noises = SoundSystem.characterNoises;
        Assert.Single(noises, n => n.isPlaying);
        int chosen = System.Array.FindIndex(noises, n => n.isPlaying);
        Assert.Equal(1f, noises[chosen].pitch);

        // The carousel pans away, then Rusty drops onto the start tile.
        while (!CameraFollow.fallingAtMenu)
            Game.Do("wait 0.02");
        Assert.DoesNotContain(noises, n => n.isPlaying);
        while (CameraFollow.fallingAtMenu)
            Game.Do("wait 0.02");
        Assert.Single(noises, n => n.isPlaying);
        int landed = System.Array.FindIndex(noises, n => n.isPlaying);
        Assert.NotEqual(chosen, landed);
        Assert.All(noises, n => Assert.Equal(0.85f, n.pitch));
        Assert.Empty(Player.Exceptions);
    }

    // Issue 5, mend 3.
    [Fact]
    public void HatchNew_OnTheDeathScreen_GoesStraightToTheCarouselAndHatches()
    {
        Game.ToMenu(2);
        Game.Do("press Characters", "wait 2");
        Game.Do(Videos(3));
        Game.Do("press Back", "wait 6");
        // The first tile turned away from the east-west start tile: the start tile falls at 0 m.
        Game.Do("press TapToPlay", "wait 2.5", "tap 1 0", "tap 1 0", "wait 9");
        Assert.Contains("text: A new survivor awaits!\n", Game.Screen());
        Assert.Equal(60, Settings.Points);

        Game.Do("press HatchNew", "wait 14");
        string screen = Game.Screen();
        Assert.Contains("Back", screen);
        Assert.Contains("NewSurvivor", screen);
        Assert.Equal(10, Settings.Points);
        // One of the two locked characters hatched and shows its name.
        bool flamingo = PlayerPrefs.GetInt("Flamingo_unlocked") == 1;
        Assert.NotEqual(flamingo, PlayerPrefs.GetInt("Frog_unlocked") == 1);
        Assert.Contains(flamingo ? "text: Flo\n" : "text: Hopper\n", screen);
        Assert.False(MenuControl.straightToCharousel);
        Assert.Empty(Player.Exceptions);
    }

    // Pickups lying in the world: coins not on a tile nor flying to the counter, and weather.
    static List<Vector2> Pickups()
    {
        IEnumerable<Transform> coins = Player.SceneObjects().Select(go => go.GetComponent<CurrencySpawn>())
            .Where(c => c != null && !c.isUI && c.transform.parent != null && c.transform.parent.parent == null)
            .Select(c => c.transform.parent);
        IEnumerable<Transform> weather = Player.SceneObjects().Where(go => go.GetComponent<WeatherPickup>() != null).Select(go => go.transform);
        return coins.Concat(weather).Select(t => new Vector2(t.position.x, t.position.z)).ToList();
    }

    // Issue 5, mend 4.
    [Fact]
    public void CollectedCoin_IsUnlisted_FreesItsCellAndCoinsAreToppedUp()
    {
        Game.ToMenu(1);
        // The fourth held block would come turned: unplaced, the path ends at the line's first coin.
        Game.Do("press TapToPlay", "wait 2.5", "tap 0 1", "tap 0 2", "tap 0 3");
        List<Vector2> before = Pickups();
        Assert.Equal(5, before.Count);
        Assert.Contains(new Vector2(0f, 3f), before);
        Assert.NotNull(PickupManager.GetPickupAt(0, 3));

        Game.Do("wait 5.5");
        List<Vector2> after = Pickups();
        Assert.DoesNotContain(new Vector2(0f, 3f), after);
        Assert.Null(PickupManager.GetPickupAt(0, 3));
        Assert.Equal(5, after.Count);
        Vector2 mine = new Vector2(Mathf.Round(PathfinderAI.instance.transform.position.x), Mathf.Round(PathfinderAI.instance.transform.position.z));
        List<Vector2> added = after.Except(before).ToList();
        Assert.NotEmpty(added);
        foreach (Vector2 p in added)
        {
            // Placed 8 to 14 cells from the character's cell at the time, a second or so ago.
            Assert.InRange(Vector2.Distance(p, mine), 7f, 21f);
            Assert.NotNull(PickupManager.GetPickupAt((int)p.x, (int)p.y));
        }
        Assert.Empty(Player.Exceptions);
    }
}
