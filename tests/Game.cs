using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Launches the game fresh through the start's scene builders and plays it with the start's commands.
public static class Game
{
    public static StringWriter Log;
    public static string Data;

    public static void Launch(int seed = 1, bool keepData = false)
    {
        if (!keepData || Data == null)
            Data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Log = new StringWriter();
        Player.Out = Log;
        Scenes.Register();
        Player.Launch(Data, seed, typeof(GameControl).Assembly);
    }

    // Title, loading screen, and the menu once the character has landed.
    public static void ToMenu(int seed = 1, bool keepData = false)
    {
        Launch(seed, keepData);
        Do("press PlayButton", "wait 1.5", "press ContinueButton", "wait 3");
    }

    // A press is played only on a button on screen.
    public static string Do(params string[] lines)
    {
        string output = string.Concat(lines.Select(Commands.Run));
        Assert.DoesNotContain("No active button", output);
        return output;
    }

    public static string Screen()
    {
        return Player.TextScreen();
    }

    // The menu, a run started and the scenery ring fallen out of the way of taps.
    public static void StartRun(int seed = 1, bool keepData = false)
    {
        ToMenu(seed, keepData);
        Do("press TapToPlay", "wait 2");
    }

    // Runs frame by frame until the condition holds.
    public static void WaitFor(Func<bool> condition, float maxSeconds = 20f)
    {
        float end = Time.time + maxSeconds;
        while (!condition())
        {
            Assert.True(Time.time < end, "timed out");
            Player.RunFrames(1);
        }
    }

    public static Block BlockAt(int x, int z)
    {
        return PrefabHolder.GetBlockInCoordinates(new[] { x, z });
    }

    // The path's cells, "x,z", a placeholder cell marked d.
    public static string PathCells()
    {
        Block[] path = PathfinderAI.instance.path;
        return path == null ? "" : string.Join(" ", path.Select(b => b.GetX() + "," + b.GetZ() + (b.IsDummy() ? "d" : "")));
    }

    public static bool Rumbling(Block block)
    {
        return block.GetGameObject().GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.BlockRumble");
    }

    public static T Find<T>() where T : Component
    {
        return Player.SceneObjects().Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);
    }
}
