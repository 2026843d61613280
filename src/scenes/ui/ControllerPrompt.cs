/*
 * Overlays a small controller glyph on a control's left edge and shows it only while InputMode
 * reports controller use. AttachTo builds and places the overlay. Once the overlay is in the tree,
 * _Ready subscribes to InputMode.Changed, and _ExitTree unsubscribes so the event stops calling a
 * node that has left the tree.
 */
using AutoPewPew.scenes.game;
using Godot;

namespace AutoPewPew.scenes.ui;

// Glyph overlay for a Button. Loads the xbox_button_color_<name>.png at runtime.
public partial class ControllerPrompt : TextureRect
{
    private const string GlyphDir = "res://assets/textures/ui/xbox/";
    private const float GlyphSize = 10f;

    public static ControllerPrompt AttachTo(Control button, string glyph)
    {
        var prompt = new ControllerPrompt
        {
            Texture = GD.Load<Texture2D>(GlyphDir + "xbox_button_color_" + glyph + ".png"),
            ExpandMode = ExpandModeEnum.IgnoreSize,
            StretchMode = StretchModeEnum.KeepAspectCentered,
            TextureFilter = TextureFilterEnum.Linear,
            MouseFilter = MouseFilterEnum.Ignore
        };
        button.AddChild(prompt);
        prompt.SetAnchorsPreset(LayoutPreset.CenterLeft);
        prompt.Size = new Vector2(GlyphSize, GlyphSize);
        // The glyph is centred vertically with a 2px left inset: a 40px-tall button gives y = (40
        // - 10) / 2 = 15.
        prompt.Position = new Vector2(2, (button.Size.Y - GlyphSize) / 2);
        return prompt;
    }

    public override void _Ready()
    {
        InputMode.Changed += UpdateVisibility;
        UpdateVisibility();
    }

    public override void _ExitTree() { InputMode.Changed -= UpdateVisibility; }

    private void UpdateVisibility() { Visible = InputMode.UsingController; }
}
