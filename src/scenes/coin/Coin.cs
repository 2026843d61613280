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
        CoinSprite.Frame = (int)Type switch 
        {
            (int)CoinType.Bronze => 0,
            (int)CoinType.Jade => 1,
            (int)CoinType.Diamond => 2,
            (int)CoinType.Sapphire => 3,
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
        return (int)Type switch 
        {
            (int)CoinType.Bronze => 1,
            (int)CoinType.Jade => 3,
            (int)CoinType.Diamond => 5,
            (int)CoinType.Sapphire => 10,
            _ => 0
        };
    }
}
