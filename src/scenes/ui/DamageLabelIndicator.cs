/*
 * Shows a damage number by writing it into the child DamageLabel's text.
 */
using Godot;

namespace AutoPewPew.scenes.ui;

public partial class DamageLabelIndicator : Node2D
{
    private Label DamageLabel => GetNode<Label>("DamageLabel");
    public void SetDamage(int damage)
    {
        DamageLabel.Text = damage.ToString();
    }
}
