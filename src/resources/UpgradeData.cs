/*
 * Describes one upgrade as an editor-made resource: which stat it targets, its display text and
 * icon, and a default increase amount.
 */
using Godot;
using Godot.Bridge;

namespace AutoPewPew.resources;

public enum UpgradeProperty
{
    /// <summary>
    /// This is the default value, so an upgrade left unset in the editor reports None.
    /// </summary>
    None,
    MaxHealth,
    FireRate,
    DamageMin,
    DamageMax,
    MagnetStrength,
    Speed
}

[GlobalClass]
public partial class UpgradeData : Resource
{
    [Export] public UpgradeProperty Property = UpgradeProperty.None;
    [Export] public Texture2D Icon = null;
    [Export] public string Title = "n/a";
    [Export] public string Description = "n/a";
    [Export] public string StatName = "n/a";
    [Export] public float DefaultIncrease = 0.0f;
}
