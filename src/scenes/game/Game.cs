using AutoPewPew.scenes.world;
using Godot;

namespace AutoPewPew.scenes.game;

// Main scene: owns the current world and swaps it for a fresh one on restart.
public partial class Game : Node
{
    private static readonly PackedScene WorldPrefab = GD.Load<PackedScene>("res://scenes/world/world.tscn");

    private World _world;

    public override void _Ready()
    {
        RestartWorld();
    }

    public void RestartWorld()
    {
        _world?.QueueFree();
        _world = WorldPrefab.Instantiate<World>();
        _world.Game = this;
        AddChild(_world);
        GetTree().Paused = false;
    }

    public override void _Input(InputEvent @event)
    {
        InputMode.Update(@event);
        if (@event.IsActionPressed("quit"))
        {
            GetTree().Quit();
        }
    }
}
