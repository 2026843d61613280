/*
 * Enemy settings saved as a Godot resource and edited in the inspector: health, speed, coin type,
 * texture and a curve.
 */
using Godot;
using Godot.Bridge;
using AutoPewPew.scenes.coin;

namespace AutoPewPew.resources;

[GlobalClass]
public partial class EnemyData : Resource
{
    [Export] public int MaxHealth = 4;
    [Export] public float Speed = 10;
    [Export] public Coin.CoinType CoinType;
    [Export] public Texture2D Texture;
    [Export] public Curve Frequency;
}
