// Stand-in for Godot's input: events go to _Input, then _UnhandledInput, last node first, until one is handled.
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public class InputEvent
{
    /// <summary>
    /// Only InputEventAction matches, and allowEcho and exactMatch are ignored; Godot also matches
    /// key, button and motion events mapped to the action.
    /// </summary>
    public bool IsActionPressed(string action, bool allowEcho = false, bool exactMatch = false) =>
        this is InputEventAction { Pressed: true } pressed && pressed.Action == action;
}

public class InputEventAction : InputEvent
{
    public string Action { get; set; }
    public bool Pressed { get; set; }
}

public class InputEventKey : InputEvent { }

public class InputEventJoypadButton : InputEvent { }

public class InputEventJoypadMotion : InputEvent { }

public class InputEventMouse : InputEvent
{
    public Vector2 Position { get; set; }
}

public class InputEventMouseMotion : InputEventMouse { }

public static class Input
{
    private static readonly HashSet<string> HeldActions = [];
    internal static Vector2 MousePosition;

    internal static void Reset()
    {
        HeldActions.Clear();
        MousePosition = Vector2.Zero;
    }

    /// <summary>
    /// deadzone is ignored and each held action has strength 1.
    /// </summary>
    public static Vector2 GetVector(string negativeX, string positiveX, string negativeY, string positiveY, float deadzone = -1)
    {
        var vector = new Vector2(Strength(positiveX) - Strength(negativeX), Strength(positiveY) - Strength(negativeY));
        return vector.LengthSquared() > 1 ? vector.Normalized() : vector;
    }

    private static float Strength(string action) => HeldActions.Contains(action) ? 1 : 0;

    public static void ParseInputEvent(InputEvent @event)
    {
        if (@event is InputEventAction action)
        {
            if (action.Pressed) HeldActions.Add(action.Action);
            else HeldActions.Remove(action.Action);
        }
        if (@event is InputEventMouseMotion motion) MousePosition = motion.Position;

        var tree = SceneTree.Current;
        var nodes = tree.Root.Descendants().Where(n => n.CanProcess).Reverse().ToList();
        tree.Root.InputHandled = false;
        foreach (var node in nodes)
        {
            node._Input(@event);
            if (tree.Root.InputHandled) return;
        }
        foreach (var node in nodes)
        {
            node._UnhandledInput(@event);
            if (tree.Root.InputHandled) return;
        }
    }
}
