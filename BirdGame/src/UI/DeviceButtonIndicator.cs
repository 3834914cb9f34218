/*
 * Shows an input action's icon in a child TextureRect. The exported action name is used on ready,
 * and SetAction can swap it later.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class DeviceButtonIndicator : Control
{
	[Export] private string _inputActionName = "ui_accept";
	private readonly CachedNode<TextureRect> _textureRect = new(@"AspectRatioContainer/TextureRect");
	private TextureRect TextureRect => _textureRect.Get(this);

	public override void _Ready()
	{
		SetAction(_inputActionName);
	}

	public void SetAction(string inputActionName)
	{
		// Each call assigns a new texture object instead of changing the path of the current one.
		TextureRect.Texture = new ControllerIconTexture { path = inputActionName };
	}
}
