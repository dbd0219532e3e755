using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// dotnet run --project start -- [game folder, default game] [--frames N] [--add Component]...
/// --add puts that component on the root object before the boot, as the scene would.
/// Reads one command a line from standard input: key &lt;KeyCode&gt;, hold &lt;KeyCode&gt; &lt;frames&gt;,
/// click &lt;object name or OnGUI label&gt;, point &lt;object name&gt; [x z], wait &lt;frames&gt;, screen, quit. When the
/// input ends the frames go on until the game quits or the frame limit is reached.
/// </summary>
public static class Program
{
    private static int frame;
    private static int limit = 600;

    public static int Main(string[] args)
    {
        string folder = "game";
        var root = new List<Type>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames") limit = int.Parse(args[++i]);
            else if (args[i] == "--add") root.Add(ComponentType(args[++i]));
            else folder = args[i];
        }
        Directory.SetCurrentDirectory(folder);
        Host.Reset();
        var game = new GameObject("Game");
        foreach (var type in root) game.AddComponent(type);
        game.AddComponent<Fenratro.Game>();

        string line;
        while (Running() && (line = Console.ReadLine()) != null)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "key":
                    Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                    Step(1);
                    break;
                case "hold":
                    var hold = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var heldKey = (KeyCode)Enum.Parse(typeof(KeyCode), hold[0], true);
                    Host.HoldKey(heldKey, true);
                    Step(hold.Length > 1 ? int.Parse(hold[1]) : 1);
                    Host.HoldKey(heldKey, false);
                    Step(1);
                    break;
                case "click":
                    if (!Host.Click(arg)) Console.WriteLine("> nothing to click named " + arg);
                    Step(1);
                    break;
                case "point":
                    var point = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var ground = Vector2.zero;
                    int named = point.Length;
                    if (point.Length >= 3 && float.TryParse(point[point.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                        && float.TryParse(point[point.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
                    {
                        ground = new Vector2(x, z);
                        named -= 2;
                    }
                    if (!Host.PointAt(string.Join(" ", point, 0, named), ground)) Console.WriteLine("> nothing to point at named " + arg);
                    Step(1);
                    break;
                case "wait":
                    Step(int.Parse(arg));
                    break;
                case "screen":
                    Console.Write(Host.Screen());
                    break;
                case "quit":
                    Application.Quit();
                    break;
                case "":
                    break;
                default:
                    Console.WriteLine("> unknown command: " + line);
                    break;
            }
        }
        while (Running()) Step(1);
        Console.WriteLine("> stopped after " + frame + " frames" + (Application.isQuitting ? " (quit)" : " (frame limit)"));
        return 0;
    }

    /// <summary>The game's component type of that name (or full name).</summary>
    private static Type ComponentType(string name)
    {
        foreach (var type in typeof(Fenratro.Game).Assembly.GetTypes())
            if ((type.Name == name || type.FullName == name) && typeof(Component).IsAssignableFrom(type)) return type;
        throw new ArgumentException("no component named " + name);
    }

    private static bool Running() => !Application.isQuitting && frame < limit;

    private static void Step(int frames)
    {
        for (int i = 0; i < frames && Running(); i++)
        {
            Host.Step();
            frame++;
        }
    }
}
