/*
 * A pickup area that shows the sprite frame for its coin type and, when a Player body enters,
 * gives that player the type's value and removes itself.
 */
using Godot;
using System;
using AutoPewPew.scenes.player;

namespace AutoPewPew.scenes.coin;

public partial class Coin : Area2D
{
    [Export] public CoinType Type = CoinType.Bronze;

    private Sprite2D CoinSprite => GetNode<Sprite2D>("%CoinSprite");

    public enum CoinType 
    {
        None,
        Bronze,
        Jade,
        Diamond,
        Sapphire
    }

    public override void _Ready()
    {
        // None falls to the default arm and shows frame 0, so a None coin looks like Bronze.
        CoinSprite.Frame = Type switch 
        {
            CoinType.Bronze => 0,
            CoinType.Jade => 1,
            CoinType.Diamond => 2,
            CoinType.Sapphire => 3,
            _ => 0
        };

        BodyEntered += OnBodyEntered;
    }

    private void OnBodyEntered(Node2D body)
    {
        if (body is not Player player) return;

        player.AddCoins(GetCoinValue());
        QueueFree();
    }

    private int GetCoinValue()
    {
        // A None coin is still worth 0.
        return Type switch 
        {
            CoinType.Bronze => 1,
            CoinType.Jade => 3,
            CoinType.Diamond => 5,
            CoinType.Sapphire => 10,
            _ => 0
        };
    }
}
