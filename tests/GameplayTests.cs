/*
 * Plays the game from start to finish through a Host seeded with 2. Each test drives it with the
 * same text commands that standard input would send, then looks at the node tree through Play's
 * All and One helpers. xUnit makes a new instance for each test, so every test starts on a freshly
 * loaded game. The exact counts, positions and label texts expected below depend on that fixed
 * seed.
 */
using System;
using System.Linq;
using AutoPewPew.resources;
using AutoPewPew.scenes.bullet;
using AutoPewPew.scenes.coin;
using AutoPewPew.scenes.enemy;
using AutoPewPew.scenes.explosion;
using AutoPewPew.scenes.player;
using AutoPewPew.scenes.ui;
using AutoPewPew.scenes.world;
using Godot;
using Godot.Bridge;
using Xunit;

// One test for each thing the game does, each played as the host plays it.
public class GameplayTests
{
    /// <summary>
    /// Seed 2 fixes the random rolls, so choices such as which enemy sits at index 0 or 1, or which
    /// card comes first, repeat on every run.
    /// </summary>
    private readonly Host _host = new(2);
    /// <summary>
    /// Looked up again on each access rather than cached, so it always returns the first Player in
    /// the current tree.
    /// </summary>
    private Player Player => _host.One<Player>();

    [Fact]
    public void StartSpawnsTwentyEnemiesOfSeveralKindsOnARing()
    {
        var enemies = _host.All<Enemy>();

        Assert.Equal(20, enemies.Count);
        Assert.All(enemies, e => Assert.Equal(300, (e.GlobalPosition - Player.GlobalPosition).Length(), 2));
        // Enemy kinds are told apart only by Reward here, so three distinct rewards mean at least
        // three kinds.
        Assert.Equal(3, enemies.Select(e => e.Reward).Distinct().Count());
    }

    [Fact]
    public void MoveWalksAtSpeedThenIdles()
    {
        var animation = Player.GetNode<AnimationPlayer>("AnimationPlayer");

        _host.Run("hold right");
        _host.Run("wait 0.4");
        Assert.Equal("walk", animation.CurrentAnimation);
        _host.Run("release right");
        _host.Run("hold up");
        _host.Run("wait 0.4");
        _host.Run("release up");
        _host.Run("wait 0.1");

        // Walking 0.4 s right and then 0.4 s up from the origin ends at (20, -20), which works out
        // to about 50 units a second. Up is negative Y, and the tolerance of 1 covers frame
        // rounding.
        Assert.Equal(20, Player.GlobalPosition.X, 1);
        Assert.Equal(-20, Player.GlobalPosition.Y, 1);
        Assert.Equal("idle", animation.CurrentAnimation);
    }

    [Fact]
    public void AimFollowsTheMouseOrTheStickUntilTheMouseMoves()
    {
        var pivot = Player.GetNode<Node2D>("WeaponPivot");

        _host.Run("mouse -200 0");
        _host.Run("wait 0.1");
        // A mouse at (-200, 0) points left, so the angle is either π or -π; Abs accepts both
        // signs, and the body sprite is expected to flip to face left.
        Assert.Equal(MathF.PI, Math.Abs(pivot.Rotation), 3);
        Assert.True(Player.GetNode<Sprite2D>("BodySprite").FlipH);

        _host.Run("hold aim_up");
        _host.Run("wait 0.1");
        _host.Run("release aim_up");
        _host.Run("wait 0.1");
        // The stick aim stays at -π/2 (up) after aim_up is released, because only a new mouse
        // motion replaces it.
        Assert.Equal(-MathF.PI / 2, pivot.Rotation, 3);

        _host.Run("mouse 100 0");
        _host.Run("wait 0.1");
        Assert.Equal(0, pivot.Rotation, 3);
    }

    [Fact]
    public void AutoFireShootsAlongTheAimAndFreesBulletsOffScreen()
    {
        _host.Run("mouse 0 -100");
        _host.Run("wait 0.5");
        var bullet = _host.One<Bullet>();

        // The pivot points up at -π/2 and the player is still at the origin, so BulletSpawn's
        // 16-unit offset puts the first bullet at (0, -16).
        Assert.Equal(0, (bullet.GlobalPosition - new Vector2(0, -16)).Length(), 3);
        Assert.Equal(-MathF.PI / 2, bullet.Rotation, 3);
        Assert.InRange(bullet.Damage, Player.DamageMin, Player.DamageMax);
        _host.Run("wait 0.5");
        Assert.Equal(2, _host.All<Bullet>().Count);
        _host.Run("wait 0.2");
        // After 1.2 s in all, the first bullet has left the screen, and the notifier's
        // ScreenExited has taken it out of the tree.
        Assert.False(bullet.IsInsideTree());
    }

    [Fact]
    public void HitsShowTheDamageAndHaltTheEnemy()
    {
        var golem = _host.All<Enemy>()[1];

        var indicator = _host.ShootAt(golem);
        _host.Run("wait 0.05");
        var halted = golem.GlobalPosition;
        // The enemy's position is read 0.05 s after the hit, and it must be unchanged 0.3 s later
        // for the halt to count.
        _host.Run("wait 0.3");

        // The label must also appear in show's output, which lists only visible labels.
        Assert.Contains($"DamageLabel: {indicator.GetNode<Label>("DamageLabel").Text}", _host.Run("show"));
        Assert.InRange(int.Parse(indicator.GetNode<Label>("DamageLabel").Text), 3, 5);
        Assert.Equal(halted, golem.GlobalPosition);
    }

    [Fact]
    public void KillsExplodeAndDropTheEnemysCoin()
    {
        var bat = _host.All<Enemy>()[0];

        _host.ShootAt(bat);
        // The position is read in the frame of the killing hit, and both the explosion and the
        // coin must appear exactly there.
        var diedAt = bat.GlobalPosition;
        _host.Run("wait 0.05");

        Assert.Equal(19, _host.All<Enemy>().Count);
        Assert.Equal(diedAt, _host.One<ExplosionArea>().GlobalPosition);
        Assert.Equal(Coin.CoinType.Jade, _host.One<Coin>().Type);
        Assert.Equal(diedAt, _host.One<Coin>().GlobalPosition);
    }

    [Fact]
    public void CoinsCountByKindAndTheMagnetPullsThemIn()
    {
        var world = _host.One<World>();

        // A Jade coin dropped on the player is collected within 0.1 s and shows 3/5, so it is
        // worth 3 of the 5 coins the first level needs.
        world.KillEnemy(Vector2.Zero, 0, Coin.CoinType.Jade);
        _host.Run("wait 0.1");
        Assert.Contains("CoinLabel: 3/5", _host.Run("show"));

        // A Bronze coin 25 units away has not arrived after 0.2 s but has after 0.7 s, raising the
        // count from 3 to 4, so it is worth 1.
        world.KillEnemy(new Vector2(25, 0), 0, Coin.CoinType.Bronze);
        _host.Run("wait 0.2");
        Assert.Equal(3, Player.CoinsCollected);
        _host.Run("wait 0.5");
        Assert.Equal(4, Player.CoinsCollected);

        // With MagnetStrength set to 60, a Bronze coin twice as far away, at 50 units, arrives
        // within 1 s and makes 5.
        Player.SetProperty(UpgradeProperty.MagnetStrength, 60f);
        world.KillEnemy(new Vector2(50, 0), 0, Coin.CoinType.Bronze);
        _host.Run("wait 1");
        Assert.Equal(5, Player.CoinsCollected);
    }

    [Fact]
    public void LevelUpPausesOffersThreeCardsAndAppliesTheClickedOne()
    {
        // One Diamond coin is enough to reach the first level's requirement, and 0.6 s lets the
        // upgrade animation show the cards.
        _host.One<World>().KillEnemy(Vector2.Zero, 0, Coin.CoinType.Diamond);
        _host.Run("wait 0.6");
        var shown = _host.Run("show");
        var card = _host.One<UpgradePanel>();
        // Cards are matched to their UpgradeData by title; One returns the panel first in tree
        // order, which is UpgradePanel1, the one clicked below.
        var upgrade = _host.One<UI>().PossibleUpgrades.First(u => u.Title == card.GetNode<Label>("Title").Text);

        Assert.Contains("paused", shown);
        Assert.Equal(3, shown.Split('\n').Count(line => line.StartsWith("Title: ")));
        _host.Run("click UpgradePanel1");
        _host.Run("wait 0.6");

        // The clicked card's AfterValue label must match the property's new value on the player.
        Assert.Equal(float.Parse(card.GetNode<Label>("AfterValue").Text), Player.GetProperty(upgrade.Property));
        Assert.DoesNotContain("Title: ", _host.Run("show"));
        Assert.Contains("running", _host.Run("show"));
    }

    [Fact]
    public void AnEnemysTouchCostsHealthAndAtZeroTheGameIsOverThenRestartsFromItsButton()
    {
        _host.Run("wait 9.5");
        // Health starts at 10, as the check after the restart shows, and one enemy touch within
        // 9.5 s of standing still brings it to 9.
        Assert.Equal(9, Player.CurrentHealth);

        Player.CurrentHealth = 1;
        _host.Run("wait 11");
        var shown = _host.Run("show");

        // Only the prefix of the remaining time is fixed, so frame timing cannot break the match
        // on the last digit.
        Assert.Contains("GameOverTimeLabel: TIME LEFT: 04:4", shown);
        Assert.Contains("paused", shown);
        _host.Run("click RestartButton");
        _host.Run("wait 0.6");
        Assert.Equal(10, Player.CurrentHealth);
        Assert.Contains("running", _host.Run("show"));
    }

    [Fact]
    public void TheClockCountsDownToTheEndingAndItsScore()
    {
        // 0.1 minutes is 6 s. After 1.1 s, 4.9 s remain and the clock shows 00:05; after 6.6 s it
        // is past the end and shows 00:00.
        _host.One<UI>().GameDurationMin = 0.1f;

        _host.Run("wait 1.1");
        Assert.Contains("ClockLabel: 00:05", _host.Run("show"));
        _host.Run("wait 5.5");

        var shown = _host.Run("show");
        Assert.Contains("ClockLabel: 00:00", shown);
        Assert.Contains("FinalScoreLabel: SCORE: 0", shown);
        Assert.Contains("paused", shown);
    }

    [Fact]
    public void RestartFromTheEndingStartsAFreshWorld()
    {
        var ended = _host.One<World>();
        // 0.01 minutes is 0.6 s, so a 1.2 s wait reaches the ending screen before the restart key
        // is pressed.
        _host.One<UI>().GameDurationMin = 0.01f;
        _host.Run("wait 1.2");

        _host.Run("press restart");
        _host.Run("wait 0.6");

        Assert.NotSame(ended, _host.One<World>());
        Assert.Equal(20, _host.All<Enemy>().Count);
        Assert.Contains("running", _host.Run("show"));
    }

    [Fact]
    public void InputModeFollowsTheLastDevice()
    {
        // A joypad button switches InputMode to the controller, and the hint and prompts change at
        // once, with no wait.
        _host.Run("pad up");
        Assert.Contains("QuitHint: MENU: EXIT", _host.Run("show"));
        Assert.All(_host.All<ControllerPrompt>(), prompt => Assert.True(prompt.Visible));

        // Mouse motion is an InputEventMouse, so it switches back to keyboard and mouse.
        _host.Run("mouse 10 10");
        Assert.Contains("QuitHint: ESC: EXIT", _host.Run("show"));
        Assert.All(_host.All<ControllerPrompt>(), prompt => Assert.False(prompt.Visible));
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        // Game._Input quits the tree on the quit action, and Run then reports "quit".
        Assert.Equal("quit", _host.Run("press quit"));
    }
}
