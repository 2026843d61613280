/*
 * Shows an exit hint whose key name follows the current input mode, refreshing whenever that mode
 * changes.
 */
using AutoPewPew.scenes.game;
using Godot;

namespace AutoPewPew.scenes.ui;

public partial class QuitHint : Label
{
	#region Lifecycle

	public override void _Ready()
	{
		InputMode.Changed += UpdateText;
		UpdateText();
	}

	public override void _ExitTree()
	{
		// Unsubscribing keeps the event from calling this label after it leaves the tree.
		InputMode.Changed -= UpdateText;
	}

	#endregion

	private void UpdateText()
	{
		Text = InputMode.UsingController ? "MENU: EXIT" : "ESC: EXIT";
	}
}
