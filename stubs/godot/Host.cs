// Stand-in for the Godot player that runs the game: loads the main scene, then plays it from text
// commands (standard input, or a test's calls to Run), 60 frames a second of game time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AutoPewPew.scenes.player;

namespace Godot.Bridge;

public class Host
{
    public SceneTree Tree { get; } = new();

    public Host(ulong? seed)
    {
        if (seed is { } value) GD.Seed(value);
        Tree.Root.AddChild(GD.Load<PackedScene>("res://scenes/game/game.tscn").Instantiate<Node>());
    }

    public static void Main(string[] args)
    {
        var host = new Host(args is ["--seed", var seed] ? ulong.Parse(seed) : null);
        while (!host.Tree.Quitting && Console.ReadLine() is { } line)
        {
            var output = host.Run(line);
            if (output != "") Console.WriteLine(output);
        }
    }

    public string Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case null: break;
            case "wait":
                // Game time moves only while a wait command runs, in whole frames of
                // SceneTree.FrameTime, unlike a running Godot game, whose frames follow the clock;
                // with a FrameTime of 1/60, wait 0.4 steps 24 frames, and the loop stops early
                // once the tree is quitting.
                for (var frames = Math.Round(Number(words[1]) / SceneTree.FrameTime); frames > 0 && !Tree.Quitting; frames--)
                    Tree.Frame();
                break;
            case "hold": Input.ParseInputEvent(new InputEventAction { Action = words[1], Pressed = true }); break;
            case "release": Input.ParseInputEvent(new InputEventAction { Action = words[1] }); break;
            case "press": Press(new InputEventKey(), words[1]); break;
            case "pad": Press(new InputEventJoypadButton(), words[1]); break;
            case "mouse": Input.ParseInputEvent(new InputEventMouseMotion { Position = new Vector2(Number(words[1]), Number(words[2])) }); break;
            case "click":
                var node = Visible().FirstOrDefault(n => n.Name == words[1]);
                var button = node as Button ?? node?.Descendants().OfType<Button>().FirstOrDefault(b => b.IsVisibleInTree());
                if (button == null) return $"no visible button {words[1]}";
                button.Press();
                break;
            case "show": return Show();
            default: return $"unknown command: {line}";
        }
        return Tree.Quitting ? "quit" : "";
    }

    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    private static void Press(InputEvent device, string action)
    {
        Input.ParseInputEvent(device);
        Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = true });
        Input.ParseInputEvent(new InputEventAction { Action = action });
    }

    private List<Node> Visible() =>
        Tree.Root.Descendants().Where(n => n is not CanvasItem item || item.IsVisibleInTree()).ToList();

    private string Show()
    {
        var visible = Visible();
        var lines = new List<string> { $"time {Tree.Frames * SceneTree.FrameTime:0.00} {(Tree.Paused ? "paused" : "running")}" };
        lines.AddRange(visible.OfType<Label>().Select(label => $"{label.Name}: {label.Text}"));
        lines.AddRange(visible.Where(n => n.IsScene).GroupBy(n => n.GetType().Name).Select(g => $"{g.Key} x{g.Count()}"));
        var player = visible.OfType<Player>().First().GlobalPosition;
        lines.Add(FormattableString.Invariant($"player at {player.X:0.0} {player.Y:0.0}"));
        return string.Join('\n', lines);
    }
}
