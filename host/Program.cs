/*
 * Reads --data and --seed option pairs, launches the player after registering the scenes, then
 * hands each typed line to Commands.Run and prints non-empty replies until input ends, quit is
 * typed or Player requests a quit.
 */
using System;
using System.IO;
using UnityEngine;

// The start: builds the three scenes, launches the game and plays it on commands typed on standard input.
public static class Program
{
    public static int Main(string[] args)
    {
        string data = "data";
        int seed = Environment.TickCount;
        // Arguments go in pairs, so a last name without a value is ignored.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data")
                data = args[i + 1];
            else if (args[i] == "--seed")
                seed = int.Parse(args[i + 1]);
        }
        Scenes.Register();
        Player.Launch(data, seed, typeof(GameControl).Assembly);
        Console.WriteLine("Ready. Commands: wait S, tap X Z, drag X Z, swipe DX, press NAME, key NAME, hold NAME S, screen, quit");
        string line;
        while ((line = Console.ReadLine()) != null && !Player.QuitRequested)
        {
            if (line.Trim() == "quit")
                break;
            string reply = Commands.Run(line);
            if (reply.Length > 0)
                Console.Write(reply);
        }
        return 0;
    }
}
