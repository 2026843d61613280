// Stand-in for the game's .tscn scenes, which this repository does not hold: for each scene the scripts
// load, the nodes, exported values, process modes and connections that the scripts rely on, and no more.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AutoPewPew.resources;
using AutoPewPew.scenes.bullet;
using AutoPewPew.scenes.enemy;
using AutoPewPew.scenes.game;
using AutoPewPew.scenes.player;
using AutoPewPew.scenes.ui;
using AutoPewPew.scenes.world;
using Godot.Collections;

namespace Godot.Bridge;

internal static class Scenes
{
    /// <summary>
    /// Only the listed paths get their children and connections built; any other path yields a bare
    /// instance of the requested type, whereas Godot would build the nodes saved in that scene
    /// file.
    /// </summary>
    public static Node Build(string path, Type type) => path switch
    {
        "res://scenes/game/game.tscn" => new Game { Name = "Game", ProcessMode = Node.ProcessModeEnum.Always },
        "res://scenes/world/world.tscn" => BuildWorld(),
        "res://scenes/enemy/enemy.tscn" => BuildEnemy(),
        "res://scenes/bullet/bullet.tscn" => BuildBullet(),
        "res://scenes/ui/damage_label_indicator.tscn" => BuildDamageLabelIndicator(),
        _ => Add(null, (Node)Activator.CreateInstance(type))
    };

    private static World BuildWorld()
    {
        var world = new World { Name = "World", ProcessMode = Node.ProcessModeEnum.Pausable, Enemies = LoadAll<EnemyData>("enemies") };

        var player = Add(world, new Player { Name = "Player", World = world });
        var weaponPivot = Add(player, new Node2D { Name = "WeaponPivot" });
        Add(weaponPivot, new Weapon { Name = "Weapon" });
        Add(weaponPivot, new Node2D { Name = "BulletSpawn", Position = new Vector2(16, 0) });
        Add(Add(player, new Area2D { Name = "MagnetArea" }), new CollisionShape2D { Name = "MagnetSphere", Shape = new CircleShape2D() });
        Add(player, new Camera2D { Name = "Camera2D" });
        Add(player, new Timer { Name = "ShootTimer" }).Timeout += player.OnShootTimer;
        RecoverAfterHurt(player);

        var ui = Add(world, new UI
        {
            Name = "UI", ProcessMode = Node.ProcessModeEnum.Always, Player = player, World = world,
            PossibleUpgrades = LoadAll<UpgradeData>("upgrades")
        });
        Add(ui, new QuitHint { Name = "QuitHint" });
        var gameOverPanel = Add(ui, new Control { Name = "GameOverPanel", Visible = false });
        Add(gameOverPanel, new Label { Name = "GameOverTimeLabel" });
        Add(gameOverPanel, new Button { Name = "RestartButton" });
        var gameWonPanel = Add(ui, new Control { Name = "GameWonPanel", Visible = false });
        Add(gameWonPanel, new Label { Name = "FinalScoreLabel" });
        Add(gameWonPanel, new Button { Name = "WonRestartButton" });
        var upgradePanels = Enumerable.Range(1, 3).Select(i => Add(ui, new UpgradePanel
        {
            Name = $"UpgradePanel{i}", Visible = false, UpgradeTextures = [new(), new(), new(), new()]
        })).ToList();

        Add(ui, new AnimationPlayer { Name = "AnimationPlayer" }).AnimationFinished += name =>
        {
            switch (name)
            {
                case "show_upgrades": upgradePanels.ForEach(p => p.Visible = true); break;
                case "hide_upgrades": upgradePanels.ForEach(p => p.Visible = false); ui.ResumeGameplay(); break;
                case "show_game_over": gameOverPanel.Visible = true; break;
                case "show_ending": gameWonPanel.Visible = true; break;
                case "hide_game_over": gameOverPanel.Visible = false; ui.DoRestart(); break;
                case "hide_ending": gameWonPanel.Visible = false; ui.DoRestart(); break;
            }
        };
        return world;
    }

    private static Enemy BuildEnemy()
    {
        var enemy = new Enemy { Name = "Enemy" };
        Add(enemy, new Timer { Name = "Timer", OneShot = true }).Timeout += () => CallByName(enemy, "OnTimerTimeout");
        RecoverAfterHurt(enemy);
        return enemy;
    }

    private static Bullet BuildBullet()
    {
        var bullet = new Bullet { Name = "Bullet" };
        Add(bullet, new VisibleOnScreenNotifier2D()).ScreenExited += bullet.OnScreenExit;
        return bullet;
    }

    private static DamageLabelIndicator BuildDamageLabelIndicator()
    {
        var indicator = new DamageLabelIndicator { Name = "DamageLabelIndicator" };
        var animationPlayer = Add(indicator, new AnimationPlayer { Name = "AnimationPlayer" });
        animationPlayer.AnimationFinished += _ => indicator.QueueFree();
        animationPlayer.Play("show");
        return indicator;
    }

    private static void RecoverAfterHurt(Node owner) =>
        Add(owner, new AnimationPlayer { Name = "AnimationPlayer" }).AnimationFinished += name =>
        {
            if (name == "hurt") CallByName(owner, "Recover");
        };

    private static T Add<T>(Node parent, T child) where T : Node
    {
        if (child.Name == "") child.Name = child.GetType().Name;
        parent?.AddChild(child);
        return child;
    }

    private static void CallByName(Node node, string method) =>
        node.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(node, null);

    private static Array<T> LoadAll<T>(string folder) where T : class => new(
        Directory.GetFiles(ProjectSettings.GlobalizePath("res://resources/" + folder), "*.tres").Order()
            .Select(file => GD.Load<T>($"res://resources/{folder}/{Path.GetFileName(file)}")));
}
