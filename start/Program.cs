using System;
using System.IO;
using UnityEngine;

/// <summary>
/// dotnet run --project start -- [game folder, default game] [--frames N]
/// Reads one command a line from standard input: key &lt;KeyCode&gt;, hold &lt;KeyCode&gt; &lt;frames&gt;,
/// click &lt;object name&gt;, wait &lt;frames&gt;, screen, quit. When the input ends the frames go on until the game quits or
/// the frame limit is reached.
/// </summary>
public static class Program
{
    private static int frame;
    private static int limit = 600;

    public static int Main(string[] args)
    {
        string folder = "game";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frames") limit = int.Parse(args[++i]);
            else folder = args[i];
        }
        Directory.SetCurrentDirectory(folder);
        Host.Reset();
        new GameObject("Game").AddComponent<Fenratro.Game>();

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
