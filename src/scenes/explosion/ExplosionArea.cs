using AutoPewPew.scenes.enemy;
using Godot;

namespace AutoPewPew.scenes.explosion;

// Deals SplashDamage to every enemy it touches, then frees itself once its animation ends.
public partial class ExplosionArea : Area2D
{
    [Export] public int SplashDamage;

    private AnimationPlayer AnimationPlayer => GetNode<AnimationPlayer>("%AnimationPlayer");

    public override void _Ready()
    {
        BodyEntered += OnBodyEntered;
        AnimationPlayer.AnimationFinished += _ => QueueFree();
        AnimationPlayer.Play("explode");
    }

    private void OnBodyEntered(Node2D body)
    {
        if (body is Enemy enemy)
        {
            enemy.TakeDamage(SplashDamage);
        }
    }
}
