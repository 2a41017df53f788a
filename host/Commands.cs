/*
 * Turns one typed line into player actions and returns the text to print, where an empty string
 * means success. Run splits the line on spaces and picks a branch by its first word. Tap, drag and
 * swipe become touch sequences on screen points, and the player advances one frame after each
 * touch change so every phase lands in its own frame. The screen command adds Map, which scans the
 * active scene objects, keeps one mark per cell by Rank and draws open tile sides around it. A
 * missing argument or a bad number falls through to a usage line.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

// The typed commands: each drives the player as a finger or a key would, or prints what is on screen.
public static class Commands
{
    /// <summary>
    /// The map reaches 5 cells each way from the player, so it covers 11 x 11 cells and 33 x 33
    /// characters.
    /// </summary>
    const int MapRadius = 5;
    const string NoWorld = "No world on this screen to tap\n";

    public static string Run(string line)
    {
        // RemoveEmptyEntries lets repeated spaces through, so "tap  3   4" still yields three
        // words; a blank line yields none and returns an empty string.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        // A missing argument indexes past the end of words, and an unparsable number makes
        // float.Parse throw FormatException; both land in the usage message below, while any other
        // exception leaves Run.
        try
        {
            switch (words[0])
            {
                case "wait":
                    Player.RunSeconds(Number(words[1]));
                    return "";
                case "tap":
                    // Tap and drag map world cells through Camera.main, so they refuse to run when
                    // the current screen has no main camera.
                    return Camera.main == null ? NoWorld : Tap(Cell(words[1], words[2]));
                case "drag":
                    return Camera.main == null ? NoWorld : Drag(Cell(words[1], words[2]));
                case "swipe":
                    return Swipe(Number(words[1]));
                case "press":
                    return Player.PressButton(words[1]) ? "" : "No active button " + words[1] + "\n";
                case "key":
                    Player.KeyDown(words[1]);
                    Player.RunFrames(1);
                    return "";
                case "hold":
                    Player.KeyHold(words[1], true);
                    Player.RunSeconds(Number(words[2]));
                    Player.KeyHold(words[1], false);
                    return "";
                case "screen":
                    // Map returns an empty string outside the game scene, so other screens print
                    // only their text.
                    return Player.TextScreen() + Map();
                default:
                    return "Unknown command: " + words[0] + "\n";
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            return "Usage: wait S, tap X Z, drag X Z, swipe DX, press NAME, key NAME, hold NAME S, screen, quit\n";
        }
    }

    static float Number(string word)
    {
        // The invariant culture makes "1.5" parse with a dot whatever the machine's locale is.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    static Vector3 Cell(string x, string z)
    {
        // The y of 0.5 is the top face of a tile, and x and z name the cell centre.
        return new Vector3(Number(x), 0.5f, Number(z));
    }

    static Vector2 ScreenPoint(Vector3 world)
    {
        // The screen depth in p.z is dropped, since touches only take a 2D point.
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        return new Vector2(p.x, p.y);
    }

    static string Tap(Vector3 cell)
    {
        // Press and release each get their own frame, so scripts that poll touches see both
        // phases.
        Player.TouchBegin(ScreenPoint(cell));
        Player.RunFrames(1);
        Player.TouchEnd();
        Player.RunFrames(1);
        return "";
    }

    static string Drag(Vector3 cell)
    {
        // The drag starts at the held block's own position on screen, so it fails with a message
        // when there is no holder or nothing is held.
        GameObject held = PrefabHolder.instance == null ? null : PrefabHolder.instance.GetBlockHeldObject();
        if (held == null)
            return "No block is held\n";
        Vector2 from = ScreenPoint(held.transform.position);
        Vector2 to = ScreenPoint(cell);
        Player.TouchBegin(from);
        Player.RunFrames(1);
        // Five moves at i / 5 = 0.2, 0.4 ... 1.0 end exactly on the target; from (100, 100) to
        // (200, 300) the touch passes (120, 140), (140, 180) and so on to (200, 300).
        for (int i = 1; i <= 5; i++)
        {
            Player.TouchMove(Vector2.Lerp(from, to, i / 5f));
            Player.RunFrames(1);
        }
        Player.TouchEnd();
        Player.RunFrames(1);
        return "";
    }

    static string Swipe(float dx)
    {
        // Starting dx / 2 left of centre keeps the stroke centred: on a screen 800 wide with dx =
        // 200 it runs from x = 300 to x = 500, and a negative dx runs right to left.
        Vector2 from = new Vector2(Screen.width * 0.5f - dx * 0.5f, Screen.height * 0.5f);
        Player.TouchBegin(from);
        Player.RunFrames(1);
        for (int i = 1; i <= 5; i++)
        {
            Player.TouchMove(from + new Vector2(dx * i / 5f, 0f));
            Player.RunFrames(1);
        }
        Player.TouchEnd();
        Player.RunFrames(1);
        return "";
    }

    // A top-down map around the player, a cell of 3 x 3 characters each: a tile's open sides are drawn
    // as lines from its middle. @ player, # tile, X obstacle, o outline, $ coin, w weather, T tornado, ~ lava.
    public static string Map()
    {
        if (PathfinderAI.instance == null || Player.SceneIndex != 2)
            return "";
        Vector3 centre = PathfinderAI.instance.transform.position;
        // The grid is centred on the player's rounded cell, so the player always falls in the
        // middle cell.
        int cx = Mathf.RoundToInt(centre.x), cz = Mathf.RoundToInt(centre.z);
        int size = MapRadius * 2 + 1;
        char[,] grid = new char[size * 3, size * 3];
        for (int r = 0; r < size * 3; r++)
            for (int c = 0; c < size * 3; c++)
                grid[r, c] = ' ';
        // Only objects active in the hierarchy count, so an inactive child such as a tile's hidden
        // lava patch is not drawn.
        GameObject[] objects = Player.SceneObjects().Where(go => go.activeInHierarchy).ToArray();
        foreach (GameObject go in objects)
        {
            char mark = Mark(go);
            if (mark == ' ')
                continue;
            Vector3 p = go.transform.position;
            // Columns grow with x and rows shrink with z, which puts north at the top: with the
            // player at (3, 7), an object at (5, 9) lands in column 7, row 3.
            int col = Mathf.RoundToInt(p.x) - cx + MapRadius, row = cz + MapRadius - Mathf.RoundToInt(p.z);
            // Objects outside the 11 x 11 window are skipped.
            if (col < 0 || row < 0 || col >= size || row >= size)
                continue;
            // Each cell owns a 3 x 3 block of characters; r0, c0 is its middle, so row 3 maps to
            // character row 10.
            int r0 = row * 3 + 1, c0 = col * 3 + 1;
            // Only one mark fits in a cell's middle, so the higher Rank wins; a blank has Rank 0
            // and any mark replaces it.
            if (Rank(mark) > Rank(grid[r0, c0]))
                grid[r0, c0] = mark;
            RotateBlock block = go.GetComponent<RotateBlock>();
            // Obstacles also carry a RotateBlock, so they are kept out here and get no side lines.
            if (block != null && go.GetComponent<Obstacle>() == null)
            {
                if (block.OpenNorth()) grid[r0 - 1, c0] = '|';
                if (block.OpenSouth()) grid[r0 + 1, c0] = '|';
                if (block.OpenWest()) grid[r0, c0 - 1] = '-';
                if (block.OpenEast()) grid[r0, c0 + 1] = '-';
            }
        }
        StringBuilder sb = new StringBuilder();
        sb.Append("map around (" + cx + ", " + cz + "), north up, a cell a 3x3 box:\n");
        for (int r = 0; r < size * 3; r++)
        {
            for (int c = 0; c < size * 3; c++)
                sb.Append(grid[r, c] == ' ' && r % 3 == 1 && c % 3 == 1 ? '.' : grid[r, c]);
            sb.Append('\n');
        }
        return sb.ToString();
    }

    static char Mark(GameObject go)
    {
        // The first check compares the component against the singleton by reference; the second
        // stops a null singleton from matching every object that has no PathfinderAI.
        if (go.GetComponent<PathfinderAI>() == (object)PathfinderAI.instance && go.GetComponent<PathfinderAI>() != null)
            return '@';
        if (go.GetComponent<Tornado>() != null)
            return 'T';
        if (go.GetComponent<WeatherPickup>() != null)
            return 'w';
        CurrencySpawn coin = go.GetComponent<CurrencySpawn>();
        if (coin != null && !coin.isUI)
            return '$';
        // The checks run in order and the first match wins: an obstacle also carries a RotateBlock
        // but is marked X before the tile check is reached.
        if (go.tag == "Lava")
            return '~';
        if (go.GetComponent<Obstacle>() != null)
            return 'X';
        // Tiles under a PrefabHolder (the held block) are not drawn as placed tiles.
        if (go.GetComponent<RotateBlock>() != null && go.GetComponentInParent<PrefabHolder>() == null)
            return '#';
        if (go.tag == "Outline")
            return 'o';
        return ' ';
    }

    static int Rank(char mark)
    {
        // The rank is the position in this string, from ' ' at 0 and 'o' at 1 up to '@' at 8.
        return " o#X~w$T@".IndexOf(mark);
    }
}
