/*
 * Runs a scripted session against the example world: Main builds the world, loads the plug-in and
 * runs one frame, then hands each line of standard input to Run. Every action ends by running one
 * or more frames through PlayerLoop, so the plug-in sees the input before the next line is read.
 * Find and Print read back what the frames produced: the UI under the "UEI.Runtime" root, the
 * tooltip, the player camera, the commands sent and the spawned objects. A failing action is
 * reported and the session goes on.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The example host: builds the world, loads the plug-in, then runs a user's actions from standard
/// input, one a line, until the input ends. The loader's log and config go to the folder given as
/// the first argument, else to a new temporary folder.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Without an argument, each run gets a fresh folder named by a new GUID, so no config is
        // read back from an earlier run.
        string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "uei-host-" + Guid.NewGuid().ToString("N"));
        World.Build(folder);
        World.LoadPlugin();
        // One frame runs before any action, so the first line acts on a world where the plug-in
        // has already had a frame.
        PlayerLoop.RunFrame();
        string line;
        // Console.ReadLine gives null only at the end of input, which ends the session.
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                Run(line);
            }
            catch (Exception ex)
            {
                // Any exception from one action, such as a bad number, an unknown key name or a
                // missing UI object, becomes a line starting with "! " followed by the input line,
                // and the next line is still read.
                Console.WriteLine("! " + line + ": " + ex.Message);
            }
        }
    }

    /// <summary>Runs one action of a user, as read from a line: the action's name, then its argument.</summary>
    public static void Run(string line)
    {
        // Splitting into at most two parts keeps spaces in the argument, so "click Item Button"
        // gives the action "click" and the argument "Item Button"; trimming first means leading
        // spaces don't produce an empty action.
        string[] words = line.Trim().Split(' ', 2);
        string action = words[0];
        string argument = words.Length > 1 ? words[1] : string.Empty;
        switch (action)
        {
            // A blank or all-space line trims to "" and does nothing, not even a frame.
            case "":
                break;
            case "frame":
                // "frame 10" runs ten frames; a non-number argument throws from int.Parse and is
                // reported by Main.
                PlayerLoop.Run(int.Parse(argument, CultureInfo.InvariantCulture));
                break;
            case "key":
                Press(Key(argument));
                break;
            case "down":
            case "up":
                // Unlike "key", these leave the key held or released across later frames, so "down
                // a", "frame 5", "up a" holds A for six frames.
                Input.SetKey(Key(argument), action == "down");
                PlayerLoop.RunFrame();
                break;
            case "mouse":
                string[] point = argument.Split(' ');
                // The argument needs two numbers, as in "mouse 100 200"; with fewer, point[1] is
                // out of range and the action fails.
                Move(new Vector2(float.Parse(point[0], CultureInfo.InvariantCulture), float.Parse(point[1], CultureInfo.InvariantCulture)));
                break;
            case "point":
            case "click":
            case "rclick":
                RectTransform target = Find(argument);
                // The pointer moves to the centre of the object's screen rectangle and a frame
                // runs before any press, so the plug-in sees the hover first.
                Move(target.ScreenRect.center);
                if (action != "point")
                {
                    // "click" presses Mouse0 and "rclick" presses Mouse1; "point" only moves the
                    // pointer.
                    Press(action == "click" ? KeyCode.Mouse0 : KeyCode.Mouse1);
                }
                break;
            case "type":
                Input.inputString = argument;
                PlayerLoop.RunFrame();
                break;
            case "net":
                Together.Session.Set(argument);
                PlayerLoop.RunFrame();
                break;
            case "print":
                Print();
                break;
            default:
                throw new ArgumentException("unknown action");
        }
    }

    /// <summary>
    /// Key names match the KeyCode names without regard to case, so "space" and "Space" both give
    /// KeyCode.Space.
    /// </summary>
    private static KeyCode Key(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

    /// <summary>Held for one frame, released on the next.</summary>
    private static void Press(KeyCode key)
    {
        // A press takes two frames: the key is down for the first and up for the second.
        Input.SetKey(key, true);
        PlayerLoop.RunFrame();
        Input.SetKey(key, false);
        PlayerLoop.RunFrame();
    }

    /// <summary>
    /// The pointer stays where it is put until the next move.
    /// </summary>
    private static void Move(Vector2 position)
    {
        Input.mousePosition = position;
        PlayerLoop.RunFrame();
    }

    /// <summary>The visible UI object of that name, the plug-in's first.</summary>
    private static RectTransform Find(string name) =>
        PlayerLoop.Roots.OrderBy(root => root.name == "UEI.Runtime" ? 0 : 1)
            .SelectMany(root => root.GetComponentsInChildren<RectTransform>())
            .FirstOrDefault(rect => rect.gameObject.name == name)
        ?? throw new ArgumentException("no visible UI object named " + name);

    private static void Print()
    {
        Console.WriteLine("frame " + Time.frameCount);
        foreach (GameObject root in PlayerLoop.Roots.Where(r => r.name == "UEI.Runtime"))
        {
            // The state of the root's first child is reported as the catalog's.
            Console.WriteLine("catalog: " + (root.transform.GetChild(0).gameObject.activeSelf ? "shown" : "hidden"));
            foreach (Transform child in root.GetComponentsInChildren<Transform>())
            {
                PrintUi(child);
            }
        }
        Console.WriteLine("tooltip: " + (Tooltip.title == null ? "(none)" : Tooltip.title + " | " + Tooltip.text.Replace("\n", " / ")));
        PlayerCamera camera = PlayerCamera.main;
        Console.WriteLine("alerts: " + string.Join(" | ", camera.alerts));
        Console.WriteLine(FormattableString.Invariant(
            $"body: moveDir {camera.body.moveDir} crouching {camera.body.crouching} jump {camera.wantsJumpInput} throw {camera.timeHeldThrow:0.##} drag {(camera.dragItem != null ? camera.dragItem.id : "none")}"));
        Console.WriteLine("commands: " + string.Join(" | ", Together.Commands.Sent));
        // Objects whose names end in "(Clone)", and the root named "UEI.EntityGhost", are listed
        // with their position, and marked when inactive.
        foreach (GameObject spawned in PlayerLoop.Roots.Where(r => r.name.EndsWith("(Clone)", StringComparison.Ordinal) || r.name == "UEI.EntityGhost"))
        {
            Console.WriteLine("world: " + spawned.name + " at " + spawned.transform.position + (spawned.activeSelf ? string.Empty : " (hidden)"));
        }
    }

    /// <summary>
    /// Prints one line for a UI node that has text or a sprite and skips all other nodes.
    /// </summary>
    private static void PrintUi(Transform node)
    {
        string text = node.GetComponent<TMP_Text>()?.text;
        Sprite sprite = node.GetComponent<Image>()?.sprite;
        if (string.IsNullOrEmpty(text) && sprite == null)
        {
            return;
        }
        string path = node.name;
        // The path climbs to, but leaves out, the nearest ancestor named "Window", so
        // Window/Grid/Cell/Label prints as "Grid/Cell/Label"; with no such ancestor it goes up to
        // the root.
        for (Transform parent = node.parent; parent != null && parent.name != "Window"; parent = parent.parent)
        {
            path = parent.name + "/" + path;
        }
        // A sprite wins over text and prints as "[name]"; line breaks in text print as " / ".
        Console.WriteLine("  " + path + ": " + (sprite != null ? "[" + sprite.name + "]" : (text ?? string.Empty).Replace("\n", " / ")));
    }
}
