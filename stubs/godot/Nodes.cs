// Stand-in for Godot's 2D and UI nodes, timers, animation and audio players: only what the scripts use.
using System;

namespace Godot;

public class CanvasItem : Node
{
    public enum TextureFilterEnum { Linear = 2 }

    public bool Visible { get; set; } = true;
    public TextureFilterEnum TextureFilter { get; set; }

    public bool IsVisibleInTree() => Visible && (Parent is not CanvasItem parent || parent.IsVisibleInTree());

    /// <summary>
    /// Returns the last mouse motion position as given, with no camera or canvas transform, unlike
    /// Godot, which gives it in this item's canvas coordinates.
    /// </summary>
    public Vector2 GetGlobalMousePosition() => Input.MousePosition;
}

public class Node2D : CanvasItem
{
    public Vector2 Position { get; set; }
    public float Rotation { get; set; }
    public Vector2 Scale { get; set; } = new(1, 1);

    public Vector2 GlobalPosition
    {
        get => Parent is Node2D p ? p.GlobalPosition + (Position * p.Scale).Rotated(p.GlobalRotation) : Position;
        set => Position = Parent is Node2D p ? (value - p.GlobalPosition).Rotated(-p.GlobalRotation) / p.Scale : value;
    }

    public float GlobalRotation
    {
        get => Parent is Node2D p ? p.GlobalRotation + Rotation : Rotation;
        set => Rotation = Parent is Node2D p ? value - p.GlobalRotation : value;
    }
}

public class Sprite2D : Node2D
{
    public Texture2D Texture { get; set; }
    public int Frame { get; set; }
    public bool FlipH { get; set; }
}

public class Camera2D : Node2D { }

// Fires ScreenExited once its position leaves the 640x360 screen centred on the camera.
public class VisibleOnScreenNotifier2D : Node2D
{
    public event Action ScreenExited;
    private bool _onScreen;

    internal void Check(Vector2 screenCentre)
    {
        var offset = GlobalPosition - screenCentre;
        var onScreen = Math.Abs(offset.X) <= 320 && Math.Abs(offset.Y) <= 180;
        if (_onScreen && !onScreen) ScreenExited?.Invoke();
        _onScreen = onScreen;
    }
}

public class CanvasLayer : Node { }

public class Control : CanvasItem
{
    public enum MouseFilterEnum { Ignore = 2 }
    public enum LayoutPreset { CenterLeft = 4 }

    public Vector2 Position { get; set; }
    public Vector2 Size { get; set; }
    public MouseFilterEnum MouseFilter { get; set; }

    /// <summary>
    /// Does nothing in this stub; Godot sets the anchors, and the offsets unless they are kept, to
    /// the preset.
    /// </summary>
    public void SetAnchorsPreset(LayoutPreset preset, bool keepOffsets = false) { }
}

public class Label : Control
{
    public string Text { get; set; } = "";
}

public class Button : Control
{
    public event Action Pressed;

    internal void Press() => Pressed?.Invoke();
}

public class TextureRect : Control
{
    public enum ExpandModeEnum { IgnoreSize = 1 }
    public enum StretchModeEnum { KeepAspectCentered = 5 }

    public Texture2D Texture { get; set; }
    public ExpandModeEnum ExpandMode { get; set; }
    public StretchModeEnum StretchMode { get; set; }
}

public class AudioStreamPlayer : Node
{
    public bool Playing { get; set; }

    /// <summary>
    /// Only sets Playing: nothing sounds, fromPosition is ignored and Playing never turns false,
    /// unlike Godot, where it does once the stream ends.
    /// </summary>
    public void Play(float fromPosition = 0) => Playing = true;
}

public class Timer : Node
{
    public double WaitTime { get; set; } = 1;
    public bool OneShot { get; set; }
    public event Action Timeout;
    private double _timeLeft;
    private bool _running;

    public void Start(double timeSec = -1)
    {
        if (timeSec > 0) WaitTime = timeSec;
        _timeLeft = WaitTime;
        _running = true;
    }

    internal void Advance(double delta)
    {
        if (!_running || (_timeLeft -= delta) > 1e-6) return;
        _running = !OneShot;
        _timeLeft += WaitTime;
        Timeout?.Invoke();
    }
}

// Every animation lasts half a second; playing the one that runs goes on with it.
public class AnimationPlayer : Node
{
    public string CurrentAnimation { get; private set; } = "";
    public event Action<string> AnimationFinished;
    private double _time;

    public void Play(string name = "", double customBlend = -1, float customSpeed = 1, bool fromEnd = false)
    {
        if (name == CurrentAnimation) return;
        CurrentAnimation = name;
        _time = 0;
    }

    internal void Advance(double delta)
    {
        if (CurrentAnimation == "" || (_time += delta) < 0.5 - 1e-6) return;
        var finished = CurrentAnimation;
        CurrentAnimation = "";
        AnimationFinished?.Invoke(finished);
    }
}
