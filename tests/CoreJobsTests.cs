using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 1 to 8 of jobs.md: launch, menu, placing, turning, walking, falling tiles, game over, play again.
public class CoreJobsTests
{
    static RotateBlock Held()
    {
        return PrefabHolder.instance.GetBlockHeldObject().GetComponent<RotateBlock>();
    }

    static string Sides(RotateBlock rb)
    {
        return (rb.OpenNorth() ? "N" : "") + (rb.OpenEast() ? "E" : "") + (rb.OpenSouth() ? "S" : "") + (rb.OpenWest() ? "W" : "");
    }

    static Vector3 Character()
    {
        return PathfinderAI.instance.transform.position;
    }

    static void AssertAt(float x, float y, float z, Vector3 p)
    {
        Assert.True(Vector3.Distance(new Vector3(x, y, z), p) < 0.01f, "at " + p);
    }

    static AudioSource GameMusic()
    {
        return SoundSystem.instance.GetComponentsInChildren<AudioSource>()
            .FirstOrDefault(s => s.isPlaying && s.clip.name.StartsWith("gameMusic"));
    }

    // The scenery tiles around the start tile.
    static RotateBlock[] Ring()
    {
        return Player.SceneObjects().Select(go => go.GetComponent<RotateBlock>())
            .Where(rb => rb != null && rb.transform.parent == PrefabHolder.GetStartBlock().GetGameObject().transform).ToArray();
    }

    [Fact]
    public void Launch_TitleLoadingScreenContinue_OpensGameAndIsSilentWithSoundOff()
    {
        Game.Launch(1);
        Assert.Equal("buttons: PlayButton\n", Game.Screen());
        Game.Do("press PlayButton");
        SceneManager loader = Game.Find<SceneManager>();
        Image bar = loader.GetComponent<Image>();
        Assert.Equal(1, Player.SceneIndex);
        float[] fills = new float[5];
        for (int i = 0; i < fills.Length; i++)
        {
            Player.RunFrames(1);
            fills[i] = bar.fillAmount;
        }
        // The load climbs to 0.9, shown as a full bar, and is held there.
        Assert.Equal(new[] { 0f, 1f / 3f, 2f / 3f, 1f, 1f }, fills);
        Game.Do("wait 0.8");
        Assert.Equal("buttons: \n", Game.Screen());
        Game.Do("wait 0.3");
        Assert.Equal("buttons: ContinueButton\n", Game.Screen());
        Assert.Equal(0f, bar.fillAmount);
        Assert.Equal(1f, loader.musicSource.volume);

        // Continue fades the overlay in and the music out, then the game scene opens.
        Game.Do("press ContinueButton", "wait 0.25");
        Assert.Equal(1, Player.SceneIndex);
        Assert.InRange(loader.overlayImage.color.a, 0.2f, 0.8f);
        Assert.Equal(1f - loader.overlayImage.color.a, loader.musicSource.volume, 3);
        Game.Do("wait 0.5");
        Assert.Equal(2, Player.SceneIndex);
        Assert.Contains("TapToPlay", Game.Screen());

        // Sound turned off is saved; the next launch's loading screen is silent.
        Assert.Equal("", Game.Do("wait 3", "press Options", "wait 0.5", "press Sound", "wait 0.5"));
        Assert.Equal(1, PlayerPrefs.GetInt("SoundOn"));
        Game.Launch(1, keepData: true);
        Game.Do("press PlayButton");
        loader = Game.Find<SceneManager>();
        Assert.Equal(0f, loader.musicSource.volume);
        Assert.Equal(0f, loader.buttonSource.volume);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Menu_CharacterLandsThenTapToPlay_StartsRunWithRingFallCoinsZoomJumpAndMusic()
    {
        Game.Launch(1);
        Game.Do("press PlayButton", "wait 1.5", "press ContinueButton", "wait 0.8");
        // Still dropping onto the start tile: Tap to play is not shown yet and is refused.
        Assert.True(Character().y > 1.5f);
        Assert.DoesNotContain("Tap to play", Game.Screen());
        Assert.True(CameraFollow.fallingAtMenu);
        Game.Do("press TapToPlay");
        Assert.False(GameControl.instance.gameActive);
        Game.Do("wait 3");
        AssertAt(0f, 1f, 0f, Character());
        Assert.Contains("text: Tap to play", Game.Screen());

        RotateBlock[] ring = Ring();
        Assert.Equal(80, ring.Length);
        Butterfly[] butterflies = Player.SceneObjects().Select(go => go.GetComponent<Butterfly>()).Where(b => b != null).ToArray();
        Assert.Equal(3, butterflies.Length);
        float menuSize = Camera.main.orthographicSize;

        Game.Do("press TapToPlay", "wait 0.1");
        Assert.True(GameControl.instance.gameActive);
        Assert.True(Character().y > 1.05f);
        // The ring drops from the inside out: the nearest row is falling while the outer rows wait.
        bool Falling(RotateBlock rb) => rb == null || !rb.GetComponent<Rigidbody>().isKinematic;
        Game.Do("wait 0.3");
        Assert.All(ring.Where(rb => Mathf.Abs(rb.transform.position.x) + Mathf.Abs(rb.transform.position.z) == 1f), rb => Assert.True(Falling(rb)));
        Assert.All(ring.Where(rb => Mathf.Abs(rb.transform.position.x) == 4f), rb => Assert.False(Falling(rb)));
        Game.Do("wait 2");
        Assert.All(ring, rb => Assert.True(Falling(rb)));
        Assert.All(butterflies, b => Assert.True(b == null || b.transform.position.y > 2f));
        Assert.Equal(menuSize * 1.25f, Camera.main.orthographicSize, 3);
        // Coins on cells 3 to 6 along the start tile's open side (north).
        string coins = string.Join(" ", Player.SceneObjects().Select(go => go.GetComponent<CurrencySpawn>())
            .Where(c => c != null && !c.isUI && c.transform.position.magnitude < 8f).Select(c => c.transform.position)
            .OrderBy(p => p.z).Select(p => p.x + "," + p.z));
        Assert.Equal("0,3 0,4 0,5 0,6", coins);
        Assert.False(SoundSystem.menuMusicSource.isPlaying);
        AudioSource music = GameMusic();
        Assert.Equal("gameMusic0", music.clip.name);
        Assert.InRange(music.volume, 0.1f, 0.4f);
        Assert.Empty(Player.Exceptions);
    }

    // A finger down on the holder's edge, off the held block's own box, for a frame.
    static void TouchHolderEdge()
    {
        Vector3 p = Camera.main.WorldToScreenPoint(PrefabHolder.instance.transform.position + Camera.main.transform.right * 0.5f);
        Player.TouchBegin(new Vector2(p.x, p.y));
        Player.RunFrames(1);
    }

    static string ActiveOutlines()
    {
        return string.Join(" ", new[] { PrefabHolder.northOutline, PrefabHolder.southOutline, PrefabHolder.eastOutline, PrefabHolder.westOutline }
            .Where(o => o.activeSelf).Select(o => o.transform.position.x + "," + o.transform.position.z));
    }

    [Fact]
    public void PlaceTile_TapOrDragOnOutline_PlacesHeldBlockAndMovesOutlines()
    {
        // Seed 2: the start tile lies east-west.
        Game.StartRun(2);
        Assert.Equal("1,0 -1,0", ActiveOutlines());
        GameObject first = PrefabHolder.instance.GetBlockHeldObject();
        Game.Do("tap -1 0");
        Assert.Same(first, Game.BlockAt(-1, 0).GetGameObject());
        Assert.Equal(new Vector3(-1f, 0f, 0f), first.transform.position);
        Assert.NotSame(first, PrefabHolder.instance.GetBlockHeldObject());
        // The outlines move to the free sides of the placed tile.
        Assert.Equal("-1,1 -1,-1 -2,0", ActiveOutlines());

        GameObject second = PrefabHolder.instance.GetBlockHeldObject();
        Game.Do("drag -2 0");
        Assert.Same(second, Game.BlockAt(-2, 0).GetGameObject());
        Game.Do("tap -3 0");
        Assert.Equal("EW EW EW", string.Join(" ", new[] { -1, -2, -3 }.Select(x => Sides(Game.BlockAt(x, 0).GetRotateBlock()))));
        // The fourth held block is turned a step.
        Assert.Equal("NS", Sides(Held()));
        Assert.Equal(4, PrefabHolder.blocksInWorld.Count);

        // The character walks off the open end towards (-4, 0): a tap on that outline, within 0.5 of
        // it, places nothing.
        Game.WaitFor(() => Character().x < -3.55f);
        GameObject held = PrefabHolder.instance.GetBlockHeldObject();
        Game.Do("tap -4 0");
        Assert.True(Character().x < -3.5f);
        Assert.Null(Game.BlockAt(-4, 0));
        Assert.Same(held, PrefabHolder.instance.GetBlockHeldObject());

        // A drag held as the character falls goes back to the holder, which takes a drag again in
        // the next run.
        TouchHolderEdge();
        Game.WaitFor(() => RaycastManager.lockUI);
        Player.TouchEnd();
        Game.Do("wait 6", "press PlayAgain", "wait 2.5", "press TapToPlay", "wait 2");
        held = PrefabHolder.instance.GetBlockHeldObject();
        Vector3 cell = new[] { PrefabHolder.northOutline, PrefabHolder.southOutline, PrefabHolder.eastOutline, PrefabHolder.westOutline }.First(o => o.activeSelf).transform.position;
        TouchHolderEdge();
        Vector3 to = Camera.main.WorldToScreenPoint(cell);
        Player.TouchMove(new Vector2(to.x, to.y));
        Player.RunFrames(1);
        Player.TouchEnd();
        Player.RunFrames(1);
        Assert.Same(held, Game.BlockAt((int)cell.x, (int)cell.z)?.GetGameObject());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void TurnTile_TapPlacedTileAwayFromCharacter_TurnsItAndItsOpenSides()
    {
        Game.StartRun();
        Game.Do("tap 0 1", "tap 0 2", "tap 0 3", "tap 0 4");
        RotateBlock fourth = Game.BlockAt(0, 4).GetRotateBlock();
        RotateBlock second = Game.BlockAt(0, 2).GetRotateBlock();
        Assert.Equal("EW", Sides(fourth));
        Assert.Equal("0,0 0,1 0,2 0,3", Game.PathCells());

        Game.Do("tap 0 4", "wait 0.5");
        Assert.Equal("NS", Sides(fourth));
        Assert.Equal(180f, fourth.GetComponentInChildren<MeshRenderer>().transform.localEulerAngles.y, 1);
        Assert.Equal("0,0 0,1 0,2 0,3 0,4", Game.PathCells());
        Game.Do("tap 0 2", "wait 0.5");
        Assert.Equal("EW", Sides(second));
        Assert.Equal(90f, second.GetComponentInChildren<MeshRenderer>().transform.localEulerAngles.y, 1);
        Assert.EndsWith("0,1", Game.PathCells());
        Game.Do("tap 0 2", "wait 0.5");
        Assert.Equal("NS", Sides(second));

        // The tile the character is leaving, within 0.75 of it, does not turn.
        Game.WaitFor(() => Character().z > 1.35f);
        RotateBlock under = Game.BlockAt(0, 1).GetRotateBlock();
        Game.Do("tap 0 1", "wait 0.5");
        Assert.True(Character().z < 1.75f);
        Assert.Equal("NS", Sides(under));
        Assert.Equal(0f, under.GetComponentInChildren<MeshRenderer>().transform.localEulerAngles.y, 1);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void WalkAndScore_JoinedTiles_ScoresAMetreATileSpeedsUpAndWaitsAtDeadEnd()
    {
        Game.StartRun();
        Game.Do("tap 0 1", "tap 0 2", "tap 0 3", "tap 0 4");
        Assert.Contains("text: 0m", Game.Screen());
        Game.Do("wait 2.5");
        Assert.Contains("text: 1m", Game.Screen());
        // The fourth tile lies across: the character stops at (0, 3) and waits there.
        Game.Do("wait 3");
        Assert.Contains("text: 3m", Game.Screen());
        AssertAt(0f, 1f, 3f, Character());
        Game.Do("wait 1.5");
        AssertAt(0f, 1f, 3f, Character());
        Assert.Contains("text: 3m", Game.Screen());
        // 0.005 faster a second of walking, from 0.6.
        Assert.Equal(0.627f, PathfinderAI.walkSpeed, 3);

        // Turned to join, the path goes on.
        Game.Do("tap 0 4", "wait 2.5");
        Assert.Contains("text: 4m", Game.Screen());
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void TilesFall_SteppedStartAndFarTiles_FallAfterTheirDelays()
    {
        Game.StartRun();
        Game.Do("tap 0 1");
        float placed = Time.time;
        // A chain across the top, ending more than 5 units from where the character will be.
        Game.Do("tap 0 2", "tap 0 3", "tap 0 4", "tap 1 4", "tap 2 4", "tap 3 4", "tap 4 4", "tap 5 4");
        float farPlaced = Time.time;
        Block start = Game.BlockAt(0, 0), first = Game.BlockAt(0, 1), far = Game.BlockAt(5, 4), near = Game.BlockAt(4, 4);
        Assert.NotNull(far);

        Game.WaitFor(() => GameControl.instance.GetScore() == 1);
        float stepped = Time.time;
        // 5 s after its placement, the far tile (5.1 from the character) drops; (4, 4) stays.
        Game.WaitFor(() => !PrefabHolder.blocksInWorld.Contains(far));
        Assert.Equal(5f, Time.time - farPlaced, 1);
        Assert.True(far.GetGameObject() == null);
        Assert.Contains(near, PrefabHolder.blocksInWorld.Cast<Block>());

        // The first stepped-on tile rumbles 6 s after the step, and falls when the rumble ends.
        Game.WaitFor(() => Game.Rumbling(first));
        Assert.Equal(6f, Time.time - stepped, 1);
        Game.WaitFor(() => !PrefabHolder.blocksInWorld.Contains(first));
        Assert.Equal(7f, Time.time - stepped, 1);
        Assert.False(first.GetGameObject().GetComponent<Rigidbody>().isKinematic);

        // The start tile's countdown starts 5 s after the first placement; by then the delay is down to 5 s.
        Assert.Contains(start, PrefabHolder.blocksInWorld.Cast<Block>());
        Game.WaitFor(() => Game.Rumbling(start));
        Assert.Equal(10f, Time.time - placed, 1);
        Game.Do("wait 1.1");
        Assert.DoesNotContain(start, PrefabHolder.blocksInWorld.Cast<Block>());
        Assert.Empty(Player.Exceptions);
    }

    static GameObject[] Panels()
    {
        DeathScreen ds = Game.Find<DeathScreen>();
        return new[] { ds.sharePanel, ds.newCharPanel, ds.rewardedVideoPanel, ds.likeUsPanel, ds.rateUsPanel, ds.buyMorePanel };
    }

    [Fact]
    public void GameOver_OffAnEdgeOrTileGone_ShowsScoreSavesBestAndOnePanel()
    {
        // Off the open north edge of the second tile.
        Game.StartRun();
        Game.Do("tap 0 1", "tap 0 2");
        float rigY = CameraFollow.instance.transform.position.y;
        Game.WaitFor(() => Character().y < 0.8f);
        Assert.InRange(Character().z, 2.5f, 3f);
        // Once the character is 5 below, the camera pans down four half-heights of the view.
        Game.Do("wait 2");
        Assert.Equal(rigY - Camera.main.orthographicSize * 4f, CameraFollow.instance.transform.position.y, 2);
        Game.Do("wait 3");
        string screen = Game.Screen();
        Assert.Contains("text: Score: 2m", screen);
        Assert.Contains("text: High Score\\n2m", screen);
        Assert.Equal(2, PlayerPrefs.GetInt("BestScore"));
        Assert.Equal(new[] { true, false, false, false, false, false }, Panels().Select(p => p.activeSelf));

        // Next launch: waiting at (0, 1) before a tile turned across, it goes down with its tile.
        Game.StartRun(1, keepData: true);
        Game.Do("tap 0 1", "tap 0 2", "tap 0 2");
        Game.WaitFor(() => Character().y < 0.8f);
        Assert.Null(Game.BlockAt(0, 1));
        Game.Do("wait 4");
        screen = Game.Screen();
        Assert.Contains("text: Score: 1m", screen);
        Assert.Contains("text: High Score\\n2m", screen);
        Assert.Equal(2, PlayerPrefs.GetInt("BestScore"));
        // No new best and nothing to afford: with this seed's rolls, the video offer alone.
        Assert.Equal(new[] { false, false, true, false, false, false }, Panels().Select(p => p.activeSelf));
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void PlayAgain_AfterGameOver_RebuildsWorldAndASecondRunStarts()
    {
        Game.StartRun();
        Game.Do("tap 0 1");
        Game.WaitFor(() => Character().y < 0.8f);
        Game.Do("wait 4");
        GameObject oldStart = PrefabHolder.GetStartBlock().GetGameObject();
        Game.Do("press PlayAgain", "wait 0.2");
        Assert.False(GameControl.instance.gameActive);
        Assert.True(oldStart == null);
        Assert.Single(PrefabHolder.blocksInWorld);
        Assert.Equal(80, Ring().Length);
        Assert.True(CameraFollow.fallingAtMenu);
        Game.Do("wait 6");
        AssertAt(0f, 1f, 0f, Character());
        Assert.Contains("text: Tap to play", Game.Screen());

        Game.Do("press TapToPlay", "wait 2");
        Assert.True(GameControl.instance.gameActive);
        RotateBlock start = PrefabHolder.GetStartBlock().GetRotateBlock();
        Assert.Equal("NS", Sides(start));
        Game.Do("tap 0 1", "wait 2.5");
        Assert.Equal(2, PrefabHolder.blocksInWorld.Count);
        Assert.Contains("text: 1m", Game.Screen());

        // Play again as soon as the death screen shows puts it away for the menu and the next run.
        Game.WaitFor(() => Game.Screen().Contains("Play Again"));
        Game.Do("press PlayAgain", "wait 6");
        Assert.DoesNotContain("Play Again", Game.Screen());
        Game.Do("press TapToPlay", "wait 2");
        Assert.DoesNotContain("Score:", Game.Screen());
        Assert.Empty(Player.Exceptions);
    }
}
