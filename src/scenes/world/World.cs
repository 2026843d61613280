/*
 * Populates the level around the player and spawns the objects that combat produces. _Ready places
 * twenty enemies around the player, and each one picks its type by weights sampled at the UI's
 * current game progress. Enemies and other callers then call back in to spawn bullets, damage
 * numbers, explosions and coins. Explosions and coins are added with CallDeferred, so they enter
 * the tree at idle time rather than immediately.
 */
using System.Collections.Generic;
using AutoPewPew.resources;
using AutoPewPew.scenes.bullet;
using AutoPewPew.scenes.coin;
using AutoPewPew.scenes.enemy;
using AutoPewPew.scenes.explosion;
using AutoPewPew.scenes.game;
using AutoPewPew.scenes.player;
using AutoPewPew.scenes.ui;
using Godot;
using Godot.Collections;

namespace AutoPewPew.scenes.world;

//spawns enemies, needs access to the player   
public partial class World : Node2D
{
    /// <summary>
    /// Candidate enemy types, where each type's Frequency curve gives its spawn weight. The list
    /// must not be empty, since PickWeightedEnemy falls back to index 0.
    /// </summary>
    [Export]
    public Array<EnemyData> Enemies { get; set; } = new();

    //Node access
    private Player Player => GetNode<Player>("Player");
    private AudioStreamPlayer ExplosionAudio =>
        GetNode<AudioStreamPlayer>("%ExplosionAudio");
    private AudioStreamPlayer BulletAudio =>
        GetNode<AudioStreamPlayer>("%BulletAudio");
    private UI TheUi => GetNode<UI>("UI");
    
    /// <summary>
    /// Must be assigned by the owner before RestartGame is called, because nothing in this class
    /// sets it.
    /// </summary>
    public Game Game { get; set; }
    
    //Load objects
    private static readonly PackedScene BulletPrefab = GD.Load<PackedScene>("res://scenes/bullet/bullet.tscn");

    private static readonly PackedScene DamageIndicatorPrefab =
        GD.Load<PackedScene>("res://scenes/ui/damage_label_indicator.tscn");
    private static readonly PackedScene ExplosionAreaPrefab =
        GD.Load<PackedScene>("res://scenes/explosion/explosion_area.tscn");
    private static readonly PackedScene EnemyPrefab = GD.Load<PackedScene>("res://scenes/enemy/enemy.tscn");
    private static readonly PackedScene CoinPrefab = GD.Load<PackedScene>("res://scenes/coin/coin.tscn");

    //General Game Logic
    #region Game Logic
    public override void _Ready()
    {
        SpawnEnemies();
    }
    
    //World Objects
    public void SpawnEnemies()
    {
        var initialEnemies = 20;
        for (var i = 0; i < initialEnemies; i++)
        {
            var newEnemy = EnemyPrefab.Instantiate<Enemy>();
            // Player and World are assigned before AddChild, so they are present once the enemy
            // enters the tree.
            newEnemy.Player = Player;
            newEnemy.World = this;
            newEnemy.GlobalPosition = GetRandomSpawnPosition();
            AddChild(newEnemy);
            var gamePercent = TheUi.GetGameProgress();
            newEnemy.Setup(PickWeightedEnemy(gamePercent));
        }
    }

    /// <summary>
    /// Performs weighted random selection: weights sampled at progress are summed into running
    /// totals, and a uniform roll in [0, total] picks the first entry whose total it does not
    /// exceed. For example, weights 3 and 1 give totals 3 and 4, so a roll of 3.5 returns the
    /// second type and a roll of 2 returns the first.
    /// </summary>
    private EnemyData PickWeightedEnemy(float progress)
    {
        var cumulative = new List<float>();
        var total = 0f;
        foreach (var e in Enemies)
        {
            total += e.Frequency.Sample(progress);
            cumulative.Add(total);
        }

        var roll = GD.RandRange(0f, total);
        for (var i = 0; i < Enemies.Count; i++)
            if (roll <= cumulative[i])
                return Enemies[i];
        return Enemies[0]; // fallback
    }

    private Vector2 GetRandomSpawnPosition()
    {
        // A uniform random angle places the enemy on a circle of radius 300 around the player. For
        // example, angle 0 gives the player's position plus (300, 0).
        var direction = (float)GD.RandRange(0, Mathf.Tau);
        return Player.GlobalPosition + Vector2.FromAngle(direction) * 300;
    }
    #endregion

    //Spawned Objects
    #region World Objects
    public void KillEnemy(Vector2 globalPosition, int extraDamage, Coin.CoinType coinType)
    {
        // Every kill spawns an explosion, but coins are spawned only when the type is something
        // other than None.
        SpawnExplosion(globalPosition, extraDamage);
        if (coinType != Coin.CoinType.None)
            SpawnCoins(globalPosition, coinType);
    }

    private void SpawnCoins(Vector2 position, Coin.CoinType coinType)
    {
        var coin = CoinPrefab.Instantiate<Coin>();
        coin.GlobalPosition = position;
        coin.Type = coinType;
        CallDeferred(Node.MethodName.AddChild, coin);
    }

    public void SpawnBullet(Vector2 position, float rotation, int damage)
    {
        BulletAudio.Play();
        var newBullet = BulletPrefab.Instantiate<Bullet>();
        newBullet.GlobalPosition = position;
        newBullet.GlobalRotation = rotation;
        newBullet.Damage = damage;
        AddChild(newBullet);
    }

    public void SpawnDamageIndicator(Vector2 position, int damage)
    {
        var indicator = DamageIndicatorPrefab.Instantiate<DamageLabelIndicator>();
        AddChild(indicator);
        indicator.GlobalPosition = position;
        indicator.SetDamage(damage);
    }

    private void SpawnExplosion(Vector2 position, int damage)
    {
        var explosion = ExplosionAreaPrefab.Instantiate<ExplosionArea>();
        CallDeferred(Node.MethodName.AddChild, explosion);
        // These assignments still take effect, because the deferred AddChild runs only after this
        // method returns.
        explosion.SplashDamage = damage;
        explosion.GlobalPosition = position;
        ExplosionAudio.Play();
    }
    #endregion

    #region World State Modifiers

    public void RestartGame()
    {
        Game.RestartWorld();
    }

    #endregion
}
