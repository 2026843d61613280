/*
 * Runs the in-game HUD and the pause-driven game flow. Each frame it advances a timer while the
 * tree is unpaused, redraws coins, health and a countdown clock, and shows the ending once the
 * countdown reaches zero. Player level-up and death events pause the tree and play animations that
 * reveal the upgrade cards or the game-over panel. Choosing a card or restarting plays a matching
 * hide animation. The _hasUpgraded and _restartTriggered flags make each choice take effect only
 * once. ResumeGameplay unpauses the tree, and DoRestart hands off to World.RestartGame.
 */
using System;
using System.Linq;
using AutoPewPew.resources;
using AutoPewPew.scenes.game;
using AutoPewPew.scenes.player;
using AutoPewPew.scenes.world;
using Godot;
using Godot.Collections;

namespace AutoPewPew.scenes.ui;

/// <summary>
/// Displays Player stuff and upgrade options.
/// </summary>
public partial class UI : CanvasLayer
{
	#region Internals

	/// <summary>
	/// Mainly just menus and the clock for now.
	/// </summary>
	private Label ClockLabel => GetNode<Label>("%ClockLabel");
	private Label CoinLabel => GetNode<Label>("%CoinLabel");
	private Label HealthLabel => GetNode<Label>("%HealthLabel");
	private AnimationPlayer AnimationPlayer => GetNode<AnimationPlayer>("%AnimationPlayer");
	private Label GameOverTimeLabel => GetNode<Label>("%GameOverTimeLabel");
	private Button RestartButton => GetNode<Button>("%RestartButton");
	private Button WonRestartButton => GetNode<Button>("%WonRestartButton");
	private Label FinalScoreLabel => GetNode<Label>("%FinalScoreLabel");
	private AudioStreamPlayer LevelUpAudio => GetNode<AudioStreamPlayer>("%LevelUpAudio");
	private AudioStreamPlayer CoinAudio => GetNode<AudioStreamPlayer>("%CoinAudio");
	/// <summary>
	/// Builds a new three-element array on every access, so methods cache it in a local; index i
	/// pairs with controller prompt i and action upgrade_(i+1).
	/// </summary>
	private UpgradePanel[] UpgradePanels =>
	[
		GetNode<UpgradePanel>("%UpgradePanel1"),
		GetNode<UpgradePanel>("%UpgradePanel2"),
		GetNode<UpgradePanel>("%UpgradePanel3")
	];
	[Export] public Array<UpgradeData> PossibleUpgrades = [];
	[Export] public float GameDurationMin = 5.0f; // 5 real min

	// Quick hacks
	private bool _hasCompletedGame = false;
	private float _secsSinceStart = 0.0f;
	/// <summary>
	/// Starts true so upgrade keys are ignored until a level-up sets it false.
	/// </summary>
	private bool _hasUpgraded = true;
	/// <summary>
	/// Nothing in this class resets this flag, so after the first restart any later restart press
	/// is ignored.
	/// </summary>
	private bool _restartTriggered = false;
	[Export] public Player Player;
	[Export] public World World;

	#endregion

	#region Lifecycle

	public override void _Ready()
	{
		if (Player is not null)
		{
			Player.OnDead += OnPlayerDead;
			Player.OnLevelUp += OnPlayerLevelUp;
		}
		else
		{
			GD.PrintErr("UI doesn't have a Player!");
		}
		
		ControllerPrompt.AttachTo(RestartButton, "a");
		ControllerPrompt.AttachTo(WonRestartButton, "a");
		string[] controllerPrompts = ["x", "y", "b"];
		var upgradePanels = UpgradePanels;
		for (int i = 0; i < upgradePanels.Length; i++)
		{
			// controllerPrompts has exactly three entries, which matches the three panels.
			upgradePanels[i].AddControllerPrompt(controllerPrompts[i]);
		}
		
		// Custom signal listeners
		RestartButton.Pressed += OnRestartButtonPressed;
		WonRestartButton.Pressed += OnWonRestartButton;
		foreach (var upgradePanel in UpgradePanels)
		{
			upgradePanel.UpgradeSelected += OnUpgradeSelected;
		}
	}
	
	private void OnPlayerLevelUp()
	{
		LevelUpAudio.Play();
		GetTree().Paused = true;

		var raritySum = 0;
		foreach (var panel in UpgradePanels)
		{
			panel.RollPower();
			// The sum stays 0 only when every panel's rarity casts to 0.
			raritySum += (int)panel.Rarity;
		}

		// If every card rolled the lowest rarity,
		// make sure at least one card shows uncommon.
		if (raritySum == 0)
		{
			// Picks index 0 to 2; for example, Randi returning 7 gives 7 % 3 = 1, the second
			// panel.
			int guaranteedIndex = (int)(GD.Randi() % (uint)UpgradePanels.Length);
			UpgradePanels[guaranteedIndex].SetRarity(UpgradePanel.UpgradeRarity.Uncommon);
		}

		// Works on a copy, so filtering and shuffling leave the exported list unchanged.
		var upgrades = PossibleUpgrades.Duplicate();
		// Example: DamageMin 8 and DamageMax 12 give 13 > 12, so DamageMin upgrades are dropped
		// from this roll.
		if (Player.DamageMin + 5 > Player.DamageMax)
		{
			// Don't allow min to exceed max for now
			upgrades = new Array<UpgradeData>(upgrades.Where(
				u => u is null || u.Property != UpgradeProperty.DamageMin
			));
		}
		upgrades.Shuffle();
		var upgradePanels = UpgradePanels;
		// Stops at the shorter of the two counts. A panel with no upgrade, or with a null entry,
		// keeps its previous setup.
		for (int i = 0; i < upgradePanels.Length && i < upgrades.Count; i++)
		{
			var upgrade = upgrades[i];
			if (upgrade is null) continue;
			upgradePanels[i].Setup(upgrade, Player);
		}

		_hasUpgraded = false;
		AnimationPlayer.Play("show_upgrades");
	}
    
    #endregion

    #region Interactions

    public override void _UnhandledInput(InputEvent @event)
    {
	    if (!_hasUpgraded)
	    {
		    var panels = UpgradePanels;
		    string[] actions = ["upgrade_1", "upgrade_2", "upgrade_3"];
		    for (var i = 0; i < actions.Length; i++)
		    {
			    // While the cards are shown, action upgrade_n selects panel n and consumes the
			    // event, so the restart check below is skipped.
			    if (!@event.IsActionPressed(actions[i])) continue;
			    panels[i].Select();
			    GetViewport().SetInputAsHandled();
			    return;
		    }
	    }

	    if (@event.IsActionPressed("restart") && !_restartTriggered)
	    {
		    // The restart action only works while an end panel is visible, and it goes through the
		    // same guarded handlers as the buttons.
		    if (GetNode<Control>("GameOverPanel").Visible)
		    {
			    OnRestartButtonPressed();
			    GetViewport().SetInputAsHandled();
		    }
		    else if (GetNode<Control>("GameWonPanel").Visible)
		    {
			    OnWonRestartButton();
			    GetViewport().SetInputAsHandled();
		    }

	    }
    }

    private void OnUpgradeSelected(UpgradeProperty property, float newValue)
    {
	    // Whether from a click or a key, only the first selection applies.
	    if (_hasUpgraded) return;
	    _hasUpgraded = true;
	    Player.SetProperty(property, newValue);
	    AnimationPlayer.Play("hide_upgrades");
    }

    /// <summary>
    /// Since the dynamic difficulty will use this,
    /// naming is a bit off for now, but stay with it.
    /// </summary>
    public float GetGameProgress()
    {
	    // Example: with 5 minutes the total is 300 seconds, so 150 seconds elapsed returns 0.5;
	    // the clamp keeps the result at 1 once time runs out.
	    float gameDurationSecs = GameDurationMin * 60;
	    return Math.Clamp(_secsSinceStart / gameDurationSecs, 0, 1);
    }
    
    private void OnRestartButtonPressed()
    {
	    if (_restartTriggered) return;
	    _restartTriggered = true;
	    CoinAudio.Play();
	    AnimationPlayer.Play("hide_game_over");
    }
    
    private void OnWonRestartButton()
    {
	    if (_restartTriggered) return;
	    _restartTriggered = true;
	    CoinAudio.Play();
	    AnimationPlayer.Play("hide_ending");
    }


    public void DoRestart()
    {
	    // No need to go through the nested signal animation madness
	    World.RestartGame();
    }

    
    private void OnPlayerDead()
	{
		AnimationPlayer.Play("show_game_over");
		// Copies the clock text shown at the moment of death, so the label reads time remaining,
		// not time survived.
		GameOverTimeLabel.Text = $"TIME LEFT: {ClockLabel.Text}";
		GetTree().Paused = true;
	}

	#endregion

	#region Render

	public override void _Process(double delta)
	{
		if (!GetTree().Paused)
		{
			// Time only builds up while the tree is unpaused, so upgrade and end screens freeze
			// the clock.
			_secsSinceStart += (float)delta;
		}

		if (Player is not null)
		{
			CoinLabel.Text = $"{Player.CoinsCollected}/{Player.NextLevelRequirement}";
			HealthLabel.Text = $"{Player.CurrentHealth}/{Player.MaxHealth}";
			int gameDurationSecs = (int)(GameDurationMin * 60);
			int numSecsPassed = (int)_secsSinceStart;
			// Example: 300 - 75 = 225 gives 3 minutes and 45 seconds left, so the clock shows
			// "03:45".
			int secsLeft = gameDurationSecs - numSecsPassed;
			int minsLeft = secsLeft / 60;
			int secsLeftShifted = secsLeft - minsLeft * 60;
			ClockLabel.Text = $"{minsLeft:D2}:{secsLeftShifted:D2}";

			// _hasCompletedGame keeps FinishGame from running again on later frames.
			if (secsLeft <= 0 && !_hasCompletedGame)
			{
				// Secret ending: even tho its the same
				// thing as starting over, i'm going to
				// be cheeky and do a different thing
				// because its fun.
				FinishGame();
			}
		}
	}

	#endregion

	private void FinishGame()
	{
		_hasCompletedGame = true;
		AnimationPlayer.Play("show_ending");
		FinalScoreLabel.Text = $"SCORE: {Player.CoinsCollected}";

		// Pausing also stops _secsSinceStart, so the countdown does not keep going behind the
		// ending screen.
		GetTree().Paused = true;
	}

	public void ResumeGameplay() => GetTree().Paused = false;

}
