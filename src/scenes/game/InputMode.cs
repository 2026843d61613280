using System;
using Godot;

namespace AutoPewPew.scenes.game;

// Which device the player used last: a controller, or the keyboard and mouse.
public static class InputMode
{
    public static bool UsingController { get; private set; }

    public static event Action Changed;

    public static void Update(InputEvent @event)
    {
        var usingController = @event switch
        {
            InputEventJoypadButton or InputEventJoypadMotion => true,
            InputEventKey or InputEventMouse => false,
            _ => UsingController
        };
        if (usingController == UsingController) return;

        UsingController = usingController;
        Changed?.Invoke();
    }
}
