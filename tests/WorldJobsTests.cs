/*
 * Drives a running game through scripted step strings and checks world features: coins, obstacles,
 * tornadoes, wind, the earthquake, volcano lava, the character carousel, egg hatching and themes.
 * Each test first calls Game.ToMenu, then feeds steps through Game.Do, then reads state from scene
 * singletons, PlayerPrefs and the screen text. Small static helpers find active objects by
 * component and give the character's position. The nested Builder plays like a player, laying
 * tiles towards a goal that a callback recomputes, and polls a done predicate every quarter
 * second. Builder keeps its own path, so each test creates a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

// Jobs 9 to 17: coins, obstacles, tornadoes, weather, earthquake, volcano, carousel, hatching, themes.
public class WorldJobsTests
{
    // With a north-south start tile: the first five held blocks are straights, the fourth comes
    // turned and a second tap turns it back.
    static readonly string[] NorthLine = { "tap 0 1", "tap 0 2", "tap 0 3", "tap 0 4", "tap 0 4", "tap 0 5" };

    // A rewarded video from the carousel's "Whoops" message: 20 of the currency.
    static readonly string[] Video = { "press NewSurvivor", "wait 0.4", "press Second", "wait 0.4", "press OK", "wait 1" };
    /// <summary>
    /// Three videos in a row at 20 each come to 60, which the hatching test checks before spending
    /// 50.
    /// </summary>
    static readonly string[] ThreeVideos = Video.Concat(Video).Concat(Video).ToArray();

    /// <summary>
    /// Only objects active in the hierarchy count, so inactive objects drop out of every count the
    /// tests assert.
    /// </summary>
    static List<GameObject> Objects<T>() where T : Component
    {
        return Player.SceneObjects().Where(go => go.activeInHierarchy && go.GetComponent<T>() != null).ToList();
    }

    /// <summary>
    /// World position of the character; callers round x and z to get its grid cell.
    /// </summary>
    static Vector3 Me()
    {
        return PathfinderAI.instance.transform.position;
    }

    /// <summary>
    /// Works on the ground plane and returns (x, z), the form Builder's goals take. When no T is
    /// active, the fallback is a point 10 units north of the character, so Builder keeps heading
    /// north instead of failing.
    /// </summary>
    static Vector2 Nearest<T>() where T : Component
    {
        Vector3 me = Me();
        Vector3 p = Objects<T>().Select(go => go.transform.position).OrderBy(v => (v - me).magnitude)
            .DefaultIfEmpty(me + new Vector3(0f, 0f, 10f)).First();
        return new Vector2(p.x, p.z);
    }

    /// <summary>
    /// Compared as text, so the tests check exactly what the label shows.
    /// </summary>
    static string Counter()
    {
        return MenuControl.instance.currencyText.text;
    }

    [Fact]
    public void Coins_WalkingIntoCoins_CountsUpPulsesAndSavesForTheCharacter()
    {
        Game.ToMenu(1);
        Game.Do("press TapToPlay", "wait 2.5");
        Game.Do(NorthLine);
        Transform pulse = MenuControl.instance.currencyText.transform.parent;
        var shown = new List<string> { Counter() };
        float biggest = 0f;
        // A coin on the tile at (0, 1), then the line's coins at (0, 3), (0, 4) and (0, 5).
        for (int frame = 0; frame < 540; frame++)
        {
            Game.Do("wait 0.02");
            if (Counter() != shown.Last())
                shown.Add(Counter());
            // The pulse scales the label's parent, so the peak is tracked across every frame
            // instead of sampled once.
            biggest = Math.Max(biggest, pulse.localScale.x);
        }

        Assert.Equal(new[] { "0", "1", "2", "3", "4" }, shown);
        Assert.Equal(1.2f, biggest, 3);
        Assert.Equal(1f, pulse.localScale.x, 3);
        // Points are saved under the active character's key; Fox's key stays 0 because Fox was
        // never active.
        Assert.Equal(4, Settings.Points);
        Assert.Equal(4, PlayerPrefs.GetInt("Penguin_Points"));
        Assert.Equal(0, PlayerPrefs.GetInt("Fox_Points"));
        Assert.Empty(Player.Exceptions);

        // keepData relaunches over the saved prefs, so the menu's counter must come back as 4.
        Game.ToMenu(1, keepData: true);
        Assert.Contains("text: 4\n", Game.Screen());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Obstacles_From25m_StandInRangeGoWhenFarAndTakeNoTile()
    {
        Game.ToMenu(7);
        Game.Do("press TapToPlay", "wait 2.5");
        // Before 25 m no obstacle is active.
        Assert.Empty(Objects<Obstacle>());
        // Skips the walk to 25 m.
        GameControl.instance.UpScore(25);
        // Spawning may lag a frame or more behind UpScore, so the test polls until the set
        // appears.
        while (Objects<Obstacle>().Count == 0)
            Game.Do("wait 0.02");

        List<GameObject> first = Objects<Obstacle>();
        Vector3 me = Me();
        Assert.Equal(5, first.Count);
        foreach (GameObject go in first)
        {
            // Even footprints are centred half a cell up from the cell that was tried.
            Vector2 tried = new Vector2(Mathf.Floor(go.transform.position.x), Mathf.Floor(go.transform.position.z));
            Vector2 mine = new Vector2(Mathf.Round(me.x), Mathf.Round(me.z));
            // Each spawn must fall in a ring from 8 to 20 cells around the character and within 14
            // cells on each axis.
            Assert.InRange(Vector2.Distance(tried, mine), 8f, 20f);
            Assert.InRange(Mathf.Abs(tried.x - mine.x), 0f, 14f);
            Assert.InRange(Mathf.Abs(tried.y - mine.y), 0f, 14f);
        }

        // Walking on, those left more than 14 cells behind on an axis go and five stand again.
        Vector3[] at = first.Select(go => go.transform.position).ToArray();
        var build = new Builder();
        // Builds for up to 40 s towards the nearest obstacle, stopping as soon as any first
        // obstacle is destroyed.
        build.Play(Nearest<Obstacle>, 40, () => first.Any(go => go == null));
        Assert.Equal(5, Objects<Obstacle>().Count);
        for (int i = 0; i < 5; i++)
        {
            // The check ran within the last quarter second, a few tenths of a cell ago.
            float axis = Mathf.Max(Mathf.Abs(at[i].x - Me().x), Mathf.Abs(at[i].z - Me().z));
            // Removed ones must lie at least 13.7 cells away on their larger axis, and kept ones
            // within 14.3. That is a 0.3 margin either side of 14 for the walking done since the
            // last check.
            Assert.InRange(axis, first[i] == null ? 13.7f : 0f, first[i] == null ? 30f : 14.3f);
        }

        // Keeps building until some obstacle lands next to the outlined tile, so the blocked-tap
        // case can be tested.
        build.Play(Nearest<Obstacle>, 40, () => ObstacleBesideLastTile() != null);
        Block obstacle = ObstacleBesideLastTile();
        Assert.NotNull(obstacle);

        // The obstacle's cell beside the last tile gets no outline, and a tap there places nothing.
        int x = obstacle.GetX(), z = obstacle.GetZ();
        Assert.DoesNotContain(Outlines(), o => Mathf.RoundToInt(o.x) == x && Mathf.RoundToInt(o.z) == z);
        // A tap on the obstacle's cell must leave the block count, the held block and the cell's
        // occupant unchanged.
        int blocks = PrefabHolder.blocksInWorld.Count;
        GameObject held = PrefabHolder.instance.GetBlockHeldObject();
        Game.Do("tap " + x + " " + z);
        Assert.Equal(blocks, PrefabHolder.blocksInWorld.Count);
        Assert.Same(held, PrefabHolder.instance.GetBlockHeldObject());
        Assert.Same(obstacle, PrefabHolder.GetBlockInCoordinates(new[] { x, z }));
        Assert.Empty(Player.Exceptions);
    }

    /// <summary>
    /// Positions of active outlines only; inactive outlines are skipped.
    /// </summary>
    static List<Vector3> Outlines()
    {
        return new[] { PrefabHolder.northOutline, PrefabHolder.southOutline, PrefabHolder.eastOutline, PrefabHolder.westOutline }
            .Where(o => o.activeSelf).Select(o => o.transform.position).ToList();
    }

    // An obstacle's cell next to the tile the outlines surround (the last placed).
    static Block ObstacleBesideLastTile()
    {
        // The north outline sits one cell north of the last tile. For example, an outline at (3,
        // 0, 5) gives the last tile (3, 4).
        Vector3 last = PrefabHolder.northOutline.transform.position - Vector3.forward;
        int x = Mathf.RoundToInt(last.x), z = Mathf.RoundToInt(last.z);
        // Checks north, east, south and west in that order, and returns the first obstacle found.
        foreach (int[] cell in new[] { new[] { x, z + 1 }, new[] { x + 1, z }, new[] { x, z - 1 }, new[] { x - 1, z } })
        {
            Block b = PrefabHolder.GetBlockInCoordinates(cell);
            // A block can exist while its GameObject is gone, hence the null check before
            // GetComponent.
            if (b != null && b.GetGameObject() != null && b.GetGameObject().GetComponent<Obstacle>() != null)
                return b;
        }
        return null;
    }

    // A placed tile that is flying, thrown away.
    static GameObject ThrownTile()
    {
        // Anything above y = 1 counts as airborne. Obstacles and the held preview, which sits
        // under PrefabHolder, are excluded so only placed tiles match.
        return Objects<RotateBlock>().FirstOrDefault(go => go.transform.position.y > 1f && go.GetComponent<Obstacle>() == null
            && go.GetComponentInParent<PrefabHolder>() == null);
    }

    [Fact]
    public void Tornadoes_From30m_WanderThrowATileAwayThenTheCharacter()
    {
        Game.ToMenu(61);
        Game.Do("press TapToPlay", "wait 2.5");
        var build = new Builder();
        // Lays tiles northwards for 3 s first; done never returns true, so all 12 quarter-second
        // steps run and the character has a path before tornadoes appear.
        build.Play(() => new Vector2(0f, 10f), 3f, () => false);
        // Skips the walk to 30 m.
        GameControl.instance.UpScore(30);
        while (Objects<Tornado>().Count == 0)
            Game.Do("wait 0.02");

        List<GameObject> tornadoes = Objects<Tornado>();
        Vector2 mine = new Vector2(Mathf.Round(Me().x), Mathf.Round(Me().z));
        Assert.Equal(5, tornadoes.Count);
        Vector3[] start = tornadoes.Select(t => t.transform.position).ToArray();
        Game.Do("wait 0.5");
        // Each tornado must have moved in half a second, proving they wander.
        Assert.All(Enumerable.Range(0, 5), i => Assert.NotEqual(start[i], tornadoes[i].transform.position));
        foreach (Vector3 p in start)
        {
            // Bounds are slightly wider than the obstacles' 8 and 14 because tornado positions are
            // not snapped to cells.
            Assert.InRange(Vector2.Distance(new Vector2(p.x, p.z), mine), 7.9f, 20f);
            Assert.InRange(Mathf.Abs(p.x - mine.x), 0f, 14.1f);
            Assert.InRange(Mathf.Abs(p.z - mine.y), 0f, 14.1f);
        }

        // Walking towards the nearest, a tornado throws a tile away, then the character.
        build.Play(Nearest<Tornado>, 40, () => ThrownTile() != null);
        GameObject tile = ThrownTile();
        Assert.NotNull(tile);
        // A thrown tile is removed from the world's block list, so it no longer counts as path.
        Assert.DoesNotContain(PrefabHolder.blocksInWorld.Cast<Block>(), b => b.GetGameObject() == tile);
        Assert.True(GameControl.instance.gameActive);

        // Keeps walking at the nearest tornado until the run ends.
        build.Play(Nearest<Tornado>, 40, () => !GameControl.instance.gameActive);
        Assert.False(GameControl.instance.gameActive);
        Vector3 thrown = Me();
        // At the moment the run ends, a tornado must be within 1 unit of the character.
        Assert.InRange(Objects<Tornado>().Min(t => Vector2.Distance(new Vector2(t.transform.position.x, t.transform.position.z), new Vector2(thrown.x, thrown.z))), 0f, 1f);
        Game.Do("wait 3");
        // Three seconds later the character must be more than 5 units away, which shows it was
        // carried off.
        Assert.True(Vector3.Distance(thrown, Me()) > 5f);
        Assert.Contains("text: Score: 38m\n", Game.Screen());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Weather_WindPickup_SlowsTheWalkWithItsOverlayThenAllReturnsToNormal()
    {
        Game.ToMenu(22);
        Game.Do("press TapToPlay", "wait 2.5");
        WeatherManager weather = Game.Find<WeatherManager>();
        GameObject overlay = weather.windOverlays[0].gameObject;
        VignetteAndChromaticAberration vignette = weather.vignette;
        ColorCorrectionCurves curves = weather.colorCurves;
        var build = new Builder();
        float before = 0f;
        // The predicate records the walk speed on every poll before the overlay appears. Its last
        // value is therefore the speed just before the wind began.
        build.Play(Nearest<WeatherPickup>, 60, () =>
        {
            if (!overlay.activeSelf)
                before = PathfinderAI.walkSpeed;
            return overlay.activeSelf;
        });
        Assert.True(overlay.activeSelf);
        Assert.Contains("Activating wind", Game.Log.ToString());
        // While the wind blows, the speed drops to between 0.4 and 0.41.
        Assert.InRange(PathfinderAI.walkSpeed, 0.4f, 0.41f);

        // Two more seconds let the overlay, vignette and colour fades reach their targets before
        // their values are checked.
        build.Play(Nearest<WeatherPickup>, 2, () => false);
        Assert.Equal(0.6f, weather.windOverlays[0].color.a, 3);
        Assert.Equal(0.6f, weather.windOverlaySprites[0].color.a, 3);
        Assert.True(vignette.enabled);
        Assert.Equal(0.35f, vignette.intensity, 3);
        Assert.True(curves.enabled);
        Assert.Equal(weather.windColorSaturation, curves.saturation, 3);
        Assert.False(weather.rainOverlays[0].gameObject.activeSelf);

        // Ten seconds after the pickup the wind ends and everything fades back.
        build.Play(Nearest<WeatherPickup>, 10, () => false);
        Assert.Contains("DeActivating wind", Game.Log.ToString());
        // Once the wind ends, the speed must come back to within 0.1 above its value before the
        // wind.
        Assert.InRange(PathfinderAI.walkSpeed, before, before + 0.1f);
        Assert.False(overlay.activeSelf);
        Assert.False(vignette.enabled);
        Assert.False(curves.enabled);
        Assert.True(GameControl.instance.gameActive);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Earthquake_KeyE_ShakesTheCameraWithRumbleThenEasesOff()
    {
        Game.ToMenu(1);
        Game.Do("press TapToPlay", "wait 2.5");
        Game.Do(NorthLine);
        Transform cam = Camera.main.transform;
        AudioSource rumble = Earthquake.instance.GetComponent<AudioSource>();
        // At rest the camera has no sideways offset and the rumble is silent.
        Assert.Equal(0f, cam.localPosition.x);
        Assert.False(rumble.isPlaying);

        Game.Do("key E");
        float strongest = 0f;
        // Samples the camera's largest sideways offset over 40 steps of 0.1 s, which is 4 s of
        // shaking.
        for (int i = 0; i < 40; i++)
        {
            Game.Do("wait 0.1");
            strongest = Math.Max(strongest, Mathf.Abs(cam.localPosition.x));
        }
        Assert.InRange(strongest, 0.05f, 0.2f);
        Assert.True(rumble.isPlaying);
        Assert.Equal(1f, rumble.volume, 3);
        // The phone vibrates from the start, once a second: at 0, 1, 2, 3 and 4 s.
        Assert.Equal(5, MenuSteps.LogLines("Handheld.Vibrate").Length);

        // Slowing from 5 s, stopped at 9 s: the camera eases back, the rumble fades out and the
        // vibration ends.
        Game.Do("wait 7");
        // After 11 s in all, the camera is back to within 0.03 of centre.
        Assert.InRange(Mathf.Abs(cam.localPosition.x), 0f, 0.03f);
        Assert.False(rumble.isPlaying);
        // Vibrating once a second from 0 s until it stops at 9 s gives pulses at 0 to 8 s, which
        // makes 9.
        Assert.Equal(9, MenuSteps.LogLines("Handheld.Vibrate").Length);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Volcano_SpitsLavaOnANearTile_BurnsTheCharacterAndEndsTheRun()
    {
        Game.ToMenu(21);
        Game.Do("press TapToPlay", "wait 2.5");
        // Skips the walk to 25 m, from which obstacles, volcanoes among them, stand.
        GameControl.instance.UpScore(25);
        var build = new Builder();
        int globs = 0;
        // While any lava tile is active, the goal is 10 units north of the character, so Builder
        // goes straight on. Otherwise Builder heads for the nearest volcano.
        build.Play(() => Objects<BlockLava>().Any(l => l.GetComponent<BlockLava>().LavaActive())
                ? new Vector2(Me().x, Me().z + 10f) : Nearest<Volcano>(),
            60, () =>
            {
                // Tracks the most globs seen at once; exactly one must ever fly.
                globs = Math.Max(globs, Objects<LavaGlob>().Count);
                return !GameControl.instance.gameActive;
            });

        Assert.False(GameControl.instance.gameActive);
        Assert.Equal(1, globs);
        Vector3 me = Me();
        // Takes the volcano nearest where the character stopped as the one that fired.
        GameObject volcano = Objects<Volcano>().OrderBy(v => (v.transform.position - me).magnitude).First();
        List<GameObject> lava = Player.SceneObjects().Where(go => go.activeInHierarchy && go.tag == "Lava").ToList();
        Assert.Single(lava);
        Vector3 splat = lava[0].transform.position;
        // The splat must lie within 3 units of the volcano's base (its height is flattened to 0)
        // and within 0.8 of the character.
        Assert.InRange(Vector3.Distance(volcano.transform.position, new Vector3(splat.x, 0f, splat.z)), 0f, 3f);
        Assert.InRange(Vector2.Distance(new Vector2(splat.x, splat.z), new Vector2(me.x, me.z)), 0f, 0.8f);

        Game.Do("wait 3");
        // Three seconds after the burn, the character sprite's red channel must read 0.25.
        SpriteRenderer sprite = PathfinderAI.instance.GetComponentInChildren<Spriter2UnityDX.EntityRenderer>().GetComponentInChildren<SpriteRenderer>();
        Assert.Equal(0.25f, sprite.color.r, 3);
        // The end screen must show the score the game recorded.
        Assert.Contains("text: Score: " + GameControl.instance.GetScore() + "m\n", Game.Screen());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Carousel_ScrollFlingAndTapTheCentredOne_ActivatesUnlockedCharacterWithItsThemeAndCurrency()
    {
        Game.ToMenu(1);
        Game.Do("press Characters", "wait 2");
        // One video pays 20, enough for the checks below, which need currency on screen.
        Game.Do(Video);
        Assert.Equal("20", Counter());
        Transform container = Charousel.instance.characterContainer.transform;

        // A fast swipe flings past Frog and snaps on Flamingo; a finger resting there keeps it, and
        // tapping the locked one does nothing.
        Game.Do("swipe -300", "wait 6", "swipe 0", "wait 1");
        // Positions snap to multiples of 150, so -450 is three slots along from 0.
        Assert.Equal(-450f, container.localPosition.x);
        Game.Do("press Flamingo", "wait 1");
        Assert.Equal(-450f, container.localPosition.x);
        // Tapping a locked character leaves the active name empty and the carousel open.
        Assert.Equal("", PlayerPrefs.GetString("ActiveCharacterInternalName"));
        Assert.Contains("Back", Game.Screen());

        // Slow swipes move a character at a time.
        Game.Do("swipe 150", "wait 1", "swipe 150", "wait 1");
        Assert.Equal(-150f, container.localPosition.x);
        Game.Do("press Fox", "wait 6");
        Assert.Equal("Fox", PlayerPrefs.GetString("ActiveCharacterInternalName"));
        Assert.Equal("Fox", PathfinderAI.instance.GetCharacter().internalName);
        Assert.Equal((int)ThemeManager.Themes.Orange, ThemeManager.ThemeIndex);
        // The counter is per character, so Fox shows 0 after the Penguin video's 20.
        Assert.Equal("0", Counter());
        // After choosing, the character stands on the start tile at (0, 1, 0).
        Assert.Equal(0f, Me().x, 2);
        Assert.Equal(1f, Me().y, 1);
        Assert.Equal(0f, Me().z, 2);
        Assert.Contains("Tap to play", Game.Screen());

        // Reopened, it centres Fox and Pip's button shows Pip's 20; Back after scrolling away
        // closes it and drops Fox back onto the start tile.
        Game.Do("press Characters", "wait 2");
        Assert.Equal(-150f, container.localPosition.x);
        Assert.Contains("text: 20\n", Game.Screen());
        // Back is pressed after scrolling away from Fox, yet Fox stays the active character.
        Game.Do("swipe 150", "wait 1", "press Back", "wait 6");
        Assert.DoesNotContain("Back", Game.Screen());
        Assert.Contains("Tap to play", Game.Screen());
        Assert.Equal("Fox", PathfinderAI.instance.GetCharacter().internalName);
        Assert.Equal(0f, Me().x, 2);
        Assert.Equal(1f, Me().y, 1);
        Assert.Equal(0f, Me().z, 2);

        // A tap after a fast fling is a tap: it chooses the centred Pip and flings nothing.
        Game.Do("press Characters", "wait 2", "swipe 600", "wait 6", "press Penguin", "wait 6");
        Assert.Equal("Penguin", PlayerPrefs.GetString("ActiveCharacterInternalName"));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Hatch_NewSurvivor_WhoopsWhenShortThenPaysAndUnlocksARandomLockedCharacterForGood()
    {
        Game.ToMenu(1);
        // With no currency, NewSurvivor opens the shortfall message instead of hatching.
        Game.Do("press Characters", "wait 2", "press NewSurvivor", "wait 1");
        string whoops = Game.Screen();
        Assert.Contains("text: Whoops\n", whoops);
        Assert.Contains("text: You need 50 Fish to unlock a new survivor.\n", whoops);
        Assert.Contains("text: Purchase More\n", whoops);
        Assert.Contains("text: Free Fish\n", whoops);
        Game.Do("press Cancel", "wait 1");
        Game.Do(ThreeVideos);
        Assert.Equal(60, Settings.Points);

        // Hatching costs 50, so 60 drops to 10, and the carousel moves to the -450 slot.
        Game.Do("press NewSurvivor", "wait 4");
        Assert.Equal(-450f, Charousel.instance.characterContainer.transform.localPosition.x);
        Assert.Equal(10, Settings.Points);
        Assert.Equal(10, PlayerPrefs.GetInt("Penguin_Points"));
        // The pink egg's cracks show during the hatch and are hidden again after 8 s.
        Assert.True(Charousel.instance.eggCracks[(int)Character.EggColour.Pink].gameObject.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("Flamingo_unlocked"));
        Assert.Equal(0, PlayerPrefs.GetInt("Frog_unlocked"));
        Game.Do("wait 8");
        Assert.Contains("text: Flo\n", Game.Screen());
        Assert.Equal("10", Counter());
        Assert.False(Charousel.instance.eggCracks[(int)Character.EggColour.Pink].gameObject.activeSelf);
        Assert.Empty(Player.Exceptions);

        // After a relaunch Flo is still there to choose.
        Game.ToMenu(1, keepData: true);
        // Three -150 swipes from 0 reach -450, where the newly unlocked character sits.
        Game.Do("press Characters", "wait 2", "swipe -150", "wait 1", "swipe -150", "wait 1", "swipe -150", "wait 1");
        Assert.Contains("text: Flo\n", Game.Screen());
        Game.Do("press Flamingo", "wait 6");
        Assert.Equal("Flamingo", PlayerPrefs.GetString("ActiveCharacterInternalName"));
        Assert.Equal((int)ThemeManager.Themes.Pink, ThemeManager.ThemeIndex);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Themes_ActiveCharacterTheme_SetsLightsSkyButterfliesTilesAndObstacles()
    {
        Game.ToMenu(1);
        ThemeManager theme = ThemeManager.instance;
        // Before any choice the Ice theme applies.
        AssertTheme(theme, ThemeManager.Themes.Ice);

        Game.Do("press Characters", "wait 2", "swipe -150", "wait 1", "press Fox", "wait 6");
        AssertTheme(theme, ThemeManager.Themes.Orange);

        Game.Do("press TapToPlay", "wait 2.5");
        // Theme prefabs are named with the theme as a suffix, so the held block's clone name shows
        // which theme was used.
        Assert.EndsWith("_Orange(Clone)", PrefabHolder.instance.GetBlockHeldObject().name);
        // Skips the walk to 25 m, from which obstacles stand.
        GameControl.instance.UpScore(25);
        // Two seconds give the five obstacles time to spawn after the jump to 25 m.
        Game.Do("wait 2");
        Assert.Equal(5, Objects<Obstacle>().Count);
        Assert.All(Objects<Obstacle>(), go => Assert.EndsWith("_Orange(Clone)", go.name));
        Assert.Empty(Player.Exceptions);
    }

    static void AssertTheme(ThemeManager theme, ThemeManager.Themes expected)
    {
        // The enum value indexes every per-theme array, so those arrays must follow the enum's
        // order.
        int t = (int)expected;
        Assert.Equal(t, ThemeManager.ThemeIndex);
        Assert.Equal(theme.light1Intensities[t], theme.light1.intensity);
        Assert.Equal(theme.light2Intensities[t], theme.light2.intensity);
        Assert.Equal(theme.light3Intensities[t], theme.light3.intensity);
        // Both the main camera and the share camera take the sky colour.
        Assert.Equal(theme.skyColours[t], Camera.main.backgroundColor);
        Assert.Equal(theme.skyColours[t], theme.shareCam.backgroundColor);
        Assert.All(theme.clouds, c => Assert.Equal(theme.cloudColours[t], c.color));
        List<GameObject> butterflies = Objects<Butterfly>();
        Assert.Equal(3, butterflies.Count);
        Assert.All(butterflies, b => Assert.Equal(theme.butterflyColours[t], b.GetComponentInChildren<SpriteRenderer>().color));
        // The start tile and the ring of scenery about it.
        List<GameObject> tiles = Objects<RotateBlock>().Where(go => go.GetComponentInParent<PrefabHolder>() == null).ToList();
        Assert.Equal(81, tiles.Count);
        Assert.All(tiles, go => Assert.EndsWith("_" + expected + "(Clone)", go.name));
    }

    // Plays on as a player does: keeps three tiles laid ahead of the character, each tapped onto the
    // outline beside the last one on the side nearest the target, and turned until it joins it.
    class Builder
    {
        /// <summary>
        /// Index 0 to 3 means north, east, south, west, matching the order Open returns. (d + 2) %
        /// 4 gives the opposite side.
        /// </summary>
        static readonly int[] Dx = { 0, 1, 0, -1 }, Dz = { 1, 0, -1, 0 };
        /// <summary>
        /// Tiles laid so far, in walking order, starting with the start tile at (0, 0).
        /// </summary>
        readonly List<(int x, int z)> path = new List<(int x, int z)> { (0, 0) };
        /// <summary>
        /// The end tile's side that leads back to the previous tile. It starts at -1 so the start
        /// tile may extend on any side.
        /// </summary>
        int back = -1;

        /// <summary>
        /// A cell is free when no block is recorded there.
        /// </summary>
        static bool Free(int x, int z)
        {
            return PrefabHolder.GetBlockInCoordinates(new[] { x, z }) == null;
        }

        // Open sides north, east, south, west.
        static bool[] Open(int x, int z)
        {
            // Reads the block at the cell without a null check, so it is only called on occupied
            // cells.
            RotateBlock rb = PrefabHolder.GetBlockInCoordinates(new[] { x, z }).GetRotateBlock();
            return new[] { rb.OpenNorth(), rb.OpenEast(), rb.OpenSouth(), rb.OpenWest() };
        }

        /// <summary>
        /// Distance from the goal to the neighbour reached through that side, used to rank sides.
        /// </summary>
        float Nearness(Vector2 goal, int x, int z, int side)
        {
            return Vector2.Distance(goal, new Vector2(x + Dx[side], z + Dz[side]));
        }

        public void Play(Func<Vector2> target, float seconds, Func<bool> done)
        {
            // Each pass is a quarter second of play, and done is checked before each pass. For
            // example, 40 seconds allows at most 160 passes.
            for (float t = 0f; t < seconds && !done(); t += 0.25f)
            {
                Vector3 p = Me();
                // When the character is off the path, for example when thrown, the index is -1 and
                // no tiles are laid.
                int at = path.IndexOf((Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.z)));
                var end = path[path.Count - 1];
                // Lays tiles only while fewer than three lie ahead of the character, and only when
                // the last tap actually filled the end cell.
                while (at >= 0 && path.Count - 1 - at < 3 && !Free(end.x, end.z))
                {
                    Vector2 goal = target();
                    bool[] open = Open(end.x, end.z);
                    // Picks an open side, other than the way back, that leads to a free cell and
                    // lies nearest the goal. It yields -1 at a dead end.
                    int d = Enumerable.Range(0, 4).Where(i => i != back && open[i] && Free(end.x + Dx[i], end.z + Dz[i]))
                        .OrderBy(i => Nearness(goal, end.x, end.z, i)).DefaultIfEmpty(-1).First();
                    if (d < 0)
                        break;
                    int x = end.x + Dx[d], z = end.z + Dz[d], toEnd = (d + 2) % 4;
                    Game.Do("tap " + x + " " + z);
                    // If the cell is still free, the tap placed nothing, so building stops for
                    // this pass.
                    if (Free(x, z))
                        break;
                    // A tap turns a tile a quarter clockwise: after k taps side i opens as side i - k did.
                    bool[] sides = Open(x, z);
                    // Among turn counts that open the side facing the end tile, this picks the one
                    // whose best onward side lies nearest the goal. A turn count with no onward
                    // side scores 999 and ranks last. Example: toEnd = 2 with sides east and west
                    // open; k = 1 opens south as east was and north as west was, so north is
                    // scored.
                    int turns = Enumerable.Range(0, 4).Where(k => sides[(toEnd - k + 4) % 4])
                        .OrderBy(k => Enumerable.Range(0, 4).Where(i => i != toEnd && sides[(i - k + 4) % 4] && Free(x + Dx[i], z + Dz[i]))
                            .Select(i => Nearness(goal, x, z, i)).DefaultIfEmpty(999f).Min()).First();
                    // The placing tap counts as no turn; these are the extra quarter turns.
                    for (int k = 0; k < turns; k++)
                        Game.Do("tap " + x + " " + z);
                    path.Add((x, z));
                    // The new tile's side facing the old end is now the way back.
                    back = toEnd;
                    end = (x, z);
                }
                // Lets a quarter second of play pass before the next check.
                Game.Do("wait 0.25");
            }
        }
    }
}
