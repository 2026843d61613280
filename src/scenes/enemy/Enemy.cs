/*
 * Runs one enemy: it chases the player at Speed while in the Moving state, takes damage from
 * bullets entering its detection area, and asks the World to show damage numbers and to handle its
 * death with an overkill bonus and coin reward. Setup can override exported stats from an
 * EnemyData resource.
 */
using Godot;
using System;
using AutoPewPew.scenes.player;
using AutoPewPew.scenes.world;
using AutoPewPew.scenes.coin;
using AutoPewPew.resources;

namespace AutoPewPew.scenes.enemy;

public partial class Enemy : CharacterBody2D
{
    [Export] public float Speed = 10.0f;
    [Export] public int MaxHealth = 15;
    [Export] public Coin.CoinType Reward = Coin.CoinType.Bronze;

    private Timer Timer => GetNode<Timer>("%Timer");
    private AnimationPlayer AnimationPlayer => GetNode<AnimationPlayer>("%AnimationPlayer");
    private Sprite2D EnemySprite => GetNode<Sprite2D>("%EnemySprite");
    private Area2D BulletDetectionArea => GetNode<Area2D>("%BulletDetectionArea");

    [Export] public World World;
    [Export] public Player Player;

    private int Health { get; set; }
    private State CurrentState { get; set; } = State.Moving;

    private enum State 
    {
        Moving,
        Hurting,
        Dying
    }

    public override void _Ready()
    {
        Health = MaxHealth;
        // A random 0 to 0.6 second delay before OnTimerTimeout starts the walk animation.
        Timer.Start(GD.RandRange(0.0, 0.6));
        
        BulletDetectionArea.BodyEntered += OnBulletDetectionAreaBodyEntered;
    }

    public void Setup(EnemyData data)
    {
        Reward = data.CoinType;
        Speed = data.Speed;
        MaxHealth = data.MaxHealth;
        // Health follows the new MaxHealth whether Setup runs before or after _Ready.
        Health = MaxHealth;
        EnemySprite.Texture = data.Texture;
    }

    private void Recover()
    {
        AnimationPlayer.Play("walk");
        // Returns from Hurting to Moving so chasing resumes.
        CurrentState = State.Moving;
    }

    private void OnBulletDetectionAreaBodyEntered(Node2D body)
    {
        if (body is AutoPewPew.scenes.bullet.Bullet bullet)
        {
            // The bullet is queued for freeing before its damage is applied.
            bullet.QueueFree();
            TakeDamage(bullet.Damage);
        }
    }

    public void TakeDamage(int amount)
    {
        if (CurrentState == State.Dying || amount <= 0)
        {
            return;
        }

        AnimationPlayer.Play("hurt");
        CurrentState = State.Hurting;

        // Overkill is the damage beyond remaining health, for example 10 damage at 4 health gives
        // 6; it is negative when the enemy survives.
        int overkill = amount - Health;
        Health = Math.Clamp(Health - amount, 0, MaxHealth);

        World.SpawnDamageIndicator(GlobalPosition with { Y = GlobalPosition.Y - 16.0f }, amount);

        if (Health <= 0)
        {
            CurrentState = State.Dying;
            // Integer division halves overkill, rounding toward zero: 7 becomes 3.
            World.KillEnemy(GlobalPosition, (overkill / 2), Reward);
            QueueFree();
        }
    }

    private void OnTimerTimeout()
    {
        AnimationPlayer.Play("walk");
    }

    public override void _PhysicsProcess(double delta)
    {
        if (Player != null)
        {
            switch (CurrentState)
            {
                case State.Moving:

                    var direction = Position.DirectionTo(Player.Position);
                    Velocity = direction * Speed;
                    EnemySprite.FlipH = direction.X < 0;

                    break;

                // Any state but Moving stops the enemy in place.
                default: Velocity = Vector2.Zero; break;
            }
        }

        MoveAndSlide();
    }
}
