/*
 * Checks single rules of the game by calling its methods directly on a Host seeded with 2: rarity
 * rolls, offers, damage, splash, level costs, property setters and progress. Frames are waited on
 * only where an effect needs one to appear. The statistical checks use ranges wide enough to hold
 * under the fixed seed.
 */
using System;
using System.Linq;
using AutoPewPew.resources;
using AutoPewPew.scenes.enemy;
using AutoPewPew.scenes.explosion;
using AutoPewPew.scenes.player;
using AutoPewPew.scenes.ui;
using Godot;
using Godot.Bridge;
using Xunit;
using static AutoPewPew.scenes.ui.UpgradePanel;

// The rules and branches that the gameplay rests on.
public class RuleTests
{
    private readonly Host _host = new(2);
    private Player Player => _host.One<Player>();

    [Fact]
    public void RarityRollsFollowTheirThresholdsAndOutOfRangeIndexesAreCommon()
    {
        // The panel is built outside any scene, and RollPower only needs these four textures, one
        // for each rarity counted below.
        var panel = new UpgradePanel { UpgradeTextures = [new(), new(), new(), new()] };
        var counts = new int[4];
        for (var i = 0; i < 2000; i++)
        {
            panel.RollPower();
            counts[(int)panel.Rarity]++;
        }

        // Out of 2000 rolls, the ranges centre on 1300, 400, 200 and 100, which is 65, 20, 10 and
        // 5 percent.
        Assert.InRange(counts[0], 1220, 1380);
        Assert.InRange(counts[1], 340, 460);
        Assert.InRange(counts[2], 150, 250);
        Assert.InRange(counts[3], 60, 140);
        Assert.Equal(UpgradeRarity.Common, FromIndex(-1));
        Assert.Equal(UpgradeRarity.Common, FromIndex(4));
        Assert.Equal(UpgradeRarity.Epic, FromIndex(3));
    }

    [Fact]
    public void EveryOfferHasACardAboveCommonAndLeavesOutMinDamageWhileItWouldPassMax()
    {
        var minDamage = _host.One<UI>().PossibleUpgrades.Single(u => u.Property == UpgradeProperty.DamageMin).Title;
        bool Offered(string title) => _host.All<UpgradePanel>().Any(p => p.GetNode<Label>("Title").Text == title);

        for (var i = 0; i < 30; i++)
        {
            // Adding exactly the next requirement causes one level-up, and so one new offer of
            // cards, on each pass through the loop.
            Player.AddCoins(Player.NextLevelRequirement);
            Assert.Contains(_host.All<UpgradePanel>(), p => p.Rarity != UpgradeRarity.Common);
            Assert.False(Offered(minDamage));
        }

        // Raising DamageMax to 20 leaves room for a higher minimum, so the DamageMin card must
        // turn up in at least one of the 30 offers.
        Player.SetProperty(UpgradeProperty.DamageMax, 20);
        var offeredOnceAllowed = false;
        for (var i = 0; i < 30; i++)
        {
            Player.AddCoins(Player.NextLevelRequirement);
            offeredOnceAllowed |= Offered(minDamage);
        }
        Assert.True(offeredOnceAllowed);
    }

    [Fact]
    public void DamageOfZeroOrToADyingEnemyIsIgnored()
    {
        var enemy = _host.One<Enemy>();

        enemy.TakeDamage(0);
        _host.Run("wait 0.1");
        Assert.Empty(_host.All<DamageLabelIndicator>());
        // A hit of zero makes no label and does not halt the enemy.
        Assert.NotEqual(Vector2.Zero, enemy.Velocity);

        enemy.TakeDamage(100);
        // The second hit lands on an enemy that is already dying, so it adds neither a second
        // label nor a second explosion.
        enemy.TakeDamage(100);
        _host.Run("wait 0.05");
        Assert.Single(_host.All<DamageLabelIndicator>());
        Assert.Single(_host.All<ExplosionArea>());
    }

    [Fact]
    public void TheExplosionSplashesHalfTheOverkillOnEnemiesAround()
    {
        var enemies = _host.All<Enemy>();
        enemies[1].GlobalPosition = enemies[0].GlobalPosition + new Vector2(10, 0);

        // The overkill is 11, and half of it rounded down gives the splash of 5 expected below,
        // which lands on the enemy moved 10 units alongside.
        enemies[0].TakeDamage(enemies[0].MaxHealth + 11);
        _host.Run("wait 0.05");

        Assert.Equal(5, _host.One<ExplosionArea>().SplashDamage);
        Assert.Equal(["14", "5"], _host.All<DamageLabelIndicator>().Select(d => d.GetNode<Label>("DamageLabel").Text));
    }

    [Fact]
    public void EachLevelCostsMoreThanTheLast()
    {
        int[] requirements = [Player.NextLevelRequirement];
        for (var level = 2; level <= 4; level++)
        {
            // Each pass tops the coins up to exactly the requirement, giving 5, 11, 23 and 43,
            // steps of 6, 12 and 20.
            Player.AddCoins(Player.NextLevelRequirement - Player.CoinsCollected);
            requirements = [.. requirements, Player.NextLevelRequirement];
        }

        Assert.Equal([5, 11, 23, 43], requirements);
    }

    [Fact]
    public void UpgradesChangeTheShootTimerAndRefillHealth()
    {
        Player.CurrentHealth = 3;

        Player.SetProperty(UpgradeProperty.FireRate, 4f);
        Player.SetProperty(UpgradeProperty.MaxHealth, 12f);

        // A fire rate of 4 gives a timer wait of 1/4 = 0.25 s.
        Assert.Equal(0.25, Player.GetNode<Timer>("ShootTimer").WaitTime, 5);
        // Raising MaxHealth to 12 also refills health from 3 to 12.
        Assert.Equal(12, Player.CurrentHealth);
    }

    [Fact]
    public void GameProgressStopsAtOne()
    {
        var ui = _host.One<UI>();
        _host.Run("wait 1");

        // 0.005 minutes is 0.3 s, less than the 1 s already played, so progress clamps to 1 rather
        // than going past it.
        ui.GameDurationMin = 0.005f;

        Assert.Equal(1, ui.GetGameProgress());
    }
}
