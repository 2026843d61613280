/*
 * Shoot plays the "shoot" animation on the uniquely named AnimationPlayer node.
 */
using Godot;

public partial class Weapon : Sprite2D
{
    private AnimationPlayer AnimationPlayer =>
        GetNode<AnimationPlayer>("%AnimationPlayer");

    public void Shoot()
    {
        AnimationPlayer.Play("shoot");
    }
}
