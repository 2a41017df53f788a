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

    public static string Do(params string[] lines)
    {
        return string.Concat(lines.Select(Commands.Run));
    }

    public static string Screen()
    {
        return Player.TextScreen();
    }

    public static T Find<T>() where T : Component
    {
        return Player.SceneObjects().Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);
    }
}
