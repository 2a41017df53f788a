using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the walking and falling jobs rest on: the path choice (PathfinderAI, TreeNode), the fall
// delay (RotateBlock, WeatherManager) and the music speed (PathfinderAI.SPEED_RANGE, SoundSystem).
public class PathRulesTests
{
    static bool Open(RotateBlock rb, int dx, int dz)
    {
        return dz == 1 ? rb.OpenNorth() : dz == -1 ? rb.OpenSouth() : dx == 1 ? rb.OpenEast() : rb.OpenWest();
    }

    // Taps the placed tile at (x, z) until it is open towards each of the given sides.
    static void TurnUntilOpen(int x, int z, params (int dx, int dz)[] sides)
    {
        RotateBlock rb = Game.BlockAt(x, z).GetRotateBlock();
        for (int i = 0; i < 4 && !sides.All(s => Open(rb, s.dx, s.dz)); i++)
            Game.Do($"tap {x} {z}");
        Assert.True(sides.All(s => Open(rb, s.dx, s.dz)), rb.name + " at " + x + "," + z);
    }

    // A player keeping a path going: the held block goes on the outline ahead of the last tile and is
    // turned until it joins and opens onward, north first and never south, so the path never meets
    // itself. A held dead end is set beside the last tile, the next block diagonally ahead of it, so
    // the outline ahead comes back.
    sealed class Trail
    {
        readonly List<Block> tiles = new List<Block>();
        int x, z, dx, dz;

        public Trail()
        {
            tiles.Add(PrefabHolder.GetStartBlock());
            (dx, dz) = PrefabHolder.GetStartBlock().GetRotateBlock().OpenNorth() ? (0, 1) : (1, 0);
        }

        public RotateBlock Last
        {
            get { return tiles[tiles.Count - 1].GetRotateBlock(); }
        }

        // The cell the last tile opens onto.
        public string Next
        {
            get { return (x + dx) + "," + (z + dz); }
        }

        static bool Free(int cx, int cz)
        {
            return Game.BlockAt(cx, cz) == null;
        }

        static bool HeldDeadEnd()
        {
            return PrefabHolder.instance.GetBlockHeldObject().GetComponent<RotateBlock>().deadEnd;
        }

        public void Extend()
        {
            if (HeldDeadEnd())
                SetAsideDeadEnd();
            int nx = x + dx, nz = z + dz;
            Game.Do($"tap {nx} {nz}");
            Block placed = Game.BlockAt(nx, nz);
            Assert.True(placed != null && placed == Block.lastPlacedBlock, "not placed at " + nx + "," + nz);
            RotateBlock rb = placed.GetRotateBlock();
            for (int turn = 0; turn < 4; turn++)
            {
                if (Open(rb, -dx, -dz))
                {
                    foreach ((int sx, int sz) in new[] { (0, 1), (1, 0), (-1, 0) })
                    {
                        if ((sx == -dx && sz == -dz) || !Open(rb, sx, sz) || !Free(nx + sx, nz + sz))
                            continue;
                        (x, z, dx, dz) = (nx, nz, sx, sz);
                        tiles.Add(placed);
                        return;
                    }
                }
                Game.Do($"tap {nx} {nz}");
            }
            Assert.Fail(rb.name + " at " + nx + "," + nz + " leads nowhere");
        }

        void SetAsideDeadEnd()
        {
            foreach (int sign in new[] { 1, -1 })
            {
                int ax = dz * sign, az = dx * sign;
                if (!Free(x + ax, z + az) || !Free(x + ax + dx, z + az + dz))
                    continue;
                Game.Do($"tap {x + ax} {z + az}", $"tap {x + ax + dx} {z + az + dz}");
                Assert.False(HeldDeadEnd());
                return;
            }
            Assert.Fail("no room for a dead end beside " + x + "," + z);
        }

        int Ahead()
        {
            Block[] path = PathfinderAI.instance.path;
            return path == null ? 0 : tiles.Count - 1 - tiles.IndexOf(path[0]);
        }

        // Keeps two tiles ahead of the character for the given game time (or until a condition
        // holds), calling onFrame each frame.
        public void Walk(float seconds, Action onFrame = null, Func<bool> until = null)
        {
            float end = Time.time + seconds;
            while (Time.time < end && (until == null || !until()))
            {
                Player.RunFrames(1);
                onFrame?.Invoke();
                Assert.True(PathfinderAI.instance.transform.position.y > 0.8f, "fell at " + Time.time);
                while (Ahead() < 2 && (until == null || !until()))
                    Extend();
            }
        }
    }

    [Fact]
    public void Path_FromAFork_TakesTheLongerBranchAndOnATieTheWestOne()
    {
        // Seed 15: the sixth block is a T and the seventh a straight.
        Game.StartRun(15);
        Game.Do("tap 0 1", "tap 0 2", "tap 0 3", "tap -1 3", "tap -1 4");
        TurnUntilOpen(-1, 4, (1, 0));
        // The fork (0, 4), open south, east and west; a branch of one tile each way.
        Game.Do("tap 0 4");
        TurnUntilOpen(0, 4, (0, -1), (1, 0), (-1, 0));
        Game.Do("tap 1 4");
        TurnUntilOpen(1, 4, (-1, 0), (1, 0));
        Game.Do("wait 0.5");
        Assert.Equal("0,0 0,1 0,2 0,3 0,4 -1,4", Game.PathCells());

        // A second tile east makes that branch the longer.
        Game.Do("tap 2 4");
        TurnUntilOpen(2, 4, (-1, 0));
        Game.Do("wait 0.5");
        Assert.Equal("0,0 0,1 0,2 0,3 0,4 1,4 2,4", Game.PathCells());
        Assert.Empty(Player.Exceptions);
    }

    // The opening: three straights north and the fourth, across, at (0, 4); the character stops at (0, 3).
    static void WaitAtThirdTile()
    {
        Game.StartRun(1);
        Game.Do("tap 0 1", "tap 0 2", "tap 0 3", "tap 0 4");
        Game.WaitFor(() => GameControl.instance.GetScore() == 3);
        Game.Do("wait 1");
    }

    [Fact]
    public void Path_TurnsBackOnlyWhenNothingElseIsOpen()
    {
        WaitAtThirdTile();
        // A tile ahead that does not join gives no placeholder cell; the way back is not taken.
        Assert.Equal("0,3", Game.PathCells());
        Assert.Equal(3f, PathfinderAI.instance.transform.position.z, 3);
        // The way back ends at a tile just turned ((0, 1) turned away, (0, 2) a half turn, still
        // joined): now it is taken.
        Game.Do("tap 0 1", "tap 0 2", "tap 0 2", "wait 0.5");
        Assert.Equal("0,3 0,2", Game.PathCells());
        Game.Do("wait 0.5");
        Assert.True(PathfinderAI.instance.transform.position.z < 2.95f);

        // With the tile ahead turned to join as well, the character goes on.
        WaitAtThirdTile();
        Game.Do("tap 0 4", "tap 0 1", "tap 0 2", "tap 0 2", "wait 0.5");
        Assert.StartsWith("0,3 0,4", Game.PathCells());
        Game.Do("wait 0.5");
        Assert.True(PathfinderAI.instance.transform.position.z > 3.05f);
        Assert.Empty(Player.Exceptions);
    }

    [Fact]
    public void Path_AtAnOpenEdge_AddsAPlaceholderCellAndWalksOffIt()
    {
        // A straight's open end ahead: the placeholder is the next cell on.
        Game.StartRun(1);
        Game.Do("tap 0 1");
        Game.WaitFor(() => GameControl.instance.GetScore() == 1);
        Assert.Equal("0,1 0,2d", Game.PathCells());
        Game.WaitFor(() => PathfinderAI.instance.transform.position.y < 0.8f);
        Assert.InRange(PathfinderAI.instance.transform.position.z, 1.5f, 2f);

        // A corner's other open side (the walk stops placing after the first corner): the
        // placeholder turns with it.
        Game.StartRun(5);
        Trail trail = new Trail();
        trail.Walk(30f, null, () => IsCorner(trail.Last));
        Block corner = trail.Last.GetBlock();
        Game.WaitFor(() => PathfinderAI.instance.path[0] == corner);
        Assert.True(IsCorner(corner.GetRotateBlock()));
        Assert.Equal(corner.GetX() + "," + corner.GetZ() + " " + trail.Next + "d", Game.PathCells());
        Block placeholder = PathfinderAI.instance.path[1];
        Game.WaitFor(() => PathfinderAI.instance.transform.position.y < 0.8f);
        Vector3 at = PathfinderAI.instance.transform.position;
        Assert.True(new Vector2(at.x - placeholder.GetX(), at.z - placeholder.GetZ()).magnitude < 0.5f, "fell at " + at);
        Assert.Empty(Player.Exceptions);
    }

    static bool IsCorner(RotateBlock rb)
    {
        int open = new[] { rb.OpenNorth(), rb.OpenEast(), rb.OpenSouth(), rb.OpenWest() }.Count(o => o);
        return open == 2 && rb.OpenNorth() != rb.OpenSouth();
    }

    [Fact]
    public void FallDelay_ShrinksByHalfAStepToThree_RainAndSnowChangeItAndPutItBack()
    {
        Game.StartRun(5);
        Trail trail = new Trail();
        // Each step: the time from the character reaching a tile to the tile's rumble, to the half second.
        var steps = new List<(Block block, float time, string weather)>();
        var delays = new Dictionary<Block, float>();
        string weather = "none";
        void Watch()
        {
            Block on = PathfinderAI.instance.path?[0];
            if (on != null && on != steps.Last().block)
                steps.Add((on, Time.time, weather));
            foreach (var step in steps.Where(st => !delays.ContainsKey(st.block) && st.block.GetGameObject() != null && Game.Rumbling(st.block)))
                delays[step.block] = Mathf.Round((Time.time - step.time) * 2f) / 2f;
        }
        float[] Delays(string w) => steps.Where(st => st.weather == w && delays.ContainsKey(st.block)).Select(st => delays[st.block]).ToArray();
        steps.Add((PrefabHolder.GetStartBlock(), 0f, "start"));

        trail.Walk(16.5f, Watch);
        // 6.5 less 0.5 a step (the start tile's countdown, 5 s after the first placement, took 5) down to 3.
        Assert.Equal(new[] { 6f, 5.5f, 4.5f, 4f, 3.5f, 3f, 3f }, Delays("none").Take(7));

        // Rain, as its pickup calls it: tiles stepped on in it rumble sooner than the floor of 3 s.
        WeatherManager.PickedUp(WeatherManager.WeatherConditionsEnum.Rain);
        weather = "rain";
        Assert.Equal(0f, RotateBlock.SHORT_FALL_DELAY);
        trail.Walk(10.2f, Watch);
        Assert.Equal(3f, RotateBlock.SHORT_FALL_DELAY);
        weather = "after rain";
        trail.Walk(6f, Watch);
        Assert.True(Delays("rain").Length >= 2);
        Assert.All(Delays("rain"), d => Assert.True(d < 3f, "rain delay " + d));
        Assert.Equal(3f, Delays("after rain")[0]);

        // Snow: the floor rises by its 10 s, and a tile rumbling when it comes stops short of falling.
        Block[] rumbling = PrefabHolder.blocksInWorld.Cast<Block>().Where(b => b.GetGameObject() != null && Game.Rumbling(b)).ToArray();
        WeatherManager.PickedUp(WeatherManager.WeatherConditionsEnum.Snow);
        weather = "snow";
        Assert.Equal(13f, RotateBlock.SHORT_FALL_DELAY);
        Assert.NotEmpty(rumbling);
        trail.Walk(5f, Watch);
        Assert.All(rumbling, b => Assert.Contains(b, PrefabHolder.blocksInWorld.Cast<Block>()));
        trail.Walk(5.2f, Watch);
        Assert.Equal(3f, RotateBlock.SHORT_FALL_DELAY);
        trail.Walk(12f, Watch);
        Assert.Equal(13f, Delays("snow")[0]);
        Assert.Empty(Player.Exceptions);
    }

    static string MusicPlaying()
    {
        AudioSource source = SoundSystem.instance.GetComponentsInChildren<AudioSource>()
            .FirstOrDefault(s => s.isPlaying && s.clip.name.StartsWith("gameMusic"));
        return source == null ? "none" : source.clip.name;
    }

    [Fact]
    public void MusicSpeed_AsTheWalkSpeedsUp_MovesToTheFasterTrack()
    {
        // Issue 5, mend 2: with SPEED_RANGE at 0.6 (not -0.6) the track follows the walk speed.
        Game.StartRun(5);
        Trail trail = new Trail();
        trail.Walk(25f);
        // Walk speed 0.6 + 0.005 a second: below 0.8 the rate (speed - 0.6) / 0.6 stays under a third.
        Assert.InRange(PathfinderAI.walkSpeed, 0.65f, 0.79f);
        Assert.Equal("gameMusic0", MusicPlaying());
        trail.Walk(20f);
        Assert.True(PathfinderAI.walkSpeed > 0.8f, "walk speed " + PathfinderAI.walkSpeed);
        Assert.Equal("gameMusic1", MusicPlaying());
        Assert.Empty(Player.Exceptions);
    }
}
