/*
 * Button shown only if the player is in game when it becomes ready. Pressing it leaves the current
 * world through its host, then closes the enclosing popup if one exists.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class DisconnectButton : SoundEffectButton
{
	private readonly ParentCore _core = new();
	private readonly CachedAncestor<PopupController> _parentPopup = new();
	
	public override void _Ready()
	{
		Visible = _core.State(this).IsInGame();
		Pressed += OnPressed;
	}

	private void OnPressed()
	{
		_core.State(this).WorldState?.Host.Leave();
		_parentPopup.GetOrNull(this)?.ClosePopup();
	}
}
