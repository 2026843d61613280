/*
 * Shows one stat upgrade as a card. RollPower or SetRarity picks a rarity and its background
 * texture. Setup computes the upgraded stat from the player's current value scaled by that rarity,
 * so the rarity must be set before Setup is called. A button press or Select then raises
 * UpgradeSelected with the property and its new value.
 */
using System.Collections.Generic;
using System.Globalization;
using AutoPewPew.resources;
using AutoPewPew.scenes.player;
using Godot;
using Godot.Collections;

namespace AutoPewPew.scenes.ui;

public partial class UpgradePanel : TextureRect
{
    public delegate void UpgradeSelectedDelegate(UpgradeProperty property, float newValue);

    public event UpgradeSelectedDelegate UpgradeSelected;

    [Export] public UpgradeRarity Rarity = UpgradeRarity.Common;
    [Export] public Array<Texture2D> UpgradeTextures = [];

    private Label Title => GetNode<Label>("%Title");
    private Label Description => GetNode<Label>("%Description");
    private TextureRect Icon => GetNode<TextureRect>("%Icon");
    private Label StatName => GetNode<Label>("%StatName");
    private Label BeforeValue => GetNode<Label>("%BeforeValue");
    private Label AfterValue => GetNode<Label>("%AfterValue");
    private Button UpgradeButton => GetNode<Button>("%UpgradeButton");

    private float _upgradedValue;
    private UpgradeProperty _upgradedProperty;

    public static UpgradeRarity FromIndex(int index)
    {
        // Out-of-range indices fall back to Common, so -1 or 4 both give Common.
        return index < 0 || index > (int)UpgradeRarity.Epic ? UpgradeRarity.Common : (UpgradeRarity)index;
    }
    
    public void SetRarity(UpgradeRarity rarity)
    {
        Rarity = rarity;
        // UpgradeTextures needs one texture per rarity in enum order, or this index throws.
        Texture = UpgradeTextures[(int)Rarity];
    }

    public void RollPower()
    {
        var r = GD.Randf();
        // Cumulative thresholds: r = 0.9 passes 0.65 and 0.85 and stops at 0.95 with i = 2, giving
        // Rare. This makes the odds about 65/20/10/5 percent.
        List<float> chanceThreshold = [0.65f, 0.85f, 0.95f, 1.0f];
        var i = 0;
        foreach (var threshold in chanceThreshold)
        {
            if (r <= threshold)
            {
                SetRarity(FromIndex(i));
                return;
            }

            i++;
        }

        // Reached only if r is above 1.0.
        SetRarity(UpgradeRarity.Common);
    }

    public void Setup(UpgradeData upgradeData, Player upgradedPlayer)
    {
        Title.Text = upgradeData.Title;
        Description.Text = upgradeData.Description;
        Icon.Texture = upgradeData.Icon;
        StatName.Text = upgradeData.StatName;
        _upgradedProperty = upgradeData.Property;
        // The increase grows with rarity: a DefaultIncrease of 2 at Rare (index 2) adds 6.
        _upgradedValue = upgradedPlayer.GetProperty(upgradeData.Property) + upgradeData.DefaultIncrease * (((int)Rarity) + 1);
        BeforeValue.Text = FormatValue(upgradedPlayer.GetProperty(upgradeData.Property));
        AfterValue.Text = FormatValue(_upgradedValue);
    }

    /// <summary>
    /// 3.14 shows as "3.1" and 5 as "5", and the invariant culture keeps the dot as the separator.
    /// </summary>
    private static string FormatValue(float value) => value.ToString("0.#", CultureInfo.InvariantCulture);

    public override void _Ready()
    {
        UpgradeButton.Pressed += OnUpgradeSelected;
    }

    public void Select()
    {
        OnUpgradeSelected();
    }

    public void AddControllerPrompt(string glyph) => ControllerPrompt.AttachTo(UpgradeButton, glyph);


    private void OnUpgradeSelected()
    {
        // Sends the values stored by the most recent Setup call.
        UpgradeSelected?.Invoke(_upgradedProperty, _upgradedValue);
    }

    public enum UpgradeRarity
    {
        Common,
        Uncommon,
        Rare,
        Epic
    }
}
