/*
 * Each physics frame moves the bullet along its rotation at BulletSpeed pixels per second;
 * OnScreenExit frees it.
 */
using Godot;
using AutoPewPew.scenes.enemy;

namespace AutoPewPew.scenes.bullet;

public partial class Bullet : AnimatableBody2D
{
    [Export] public float BulletSpeed = 300.0f;
    [Export] public int Damage = 3;

    public override void _PhysicsProcess(double delta)
    {
        // A rotation of 0 points right, along positive X.
        var direction = Vector2.FromAngle(Rotation);
        var velocity = direction * BulletSpeed;
        MoveAndCollide(velocity * (float)delta);
    }

    public void OnScreenExit()
    {
        QueueFree();
    }
}
