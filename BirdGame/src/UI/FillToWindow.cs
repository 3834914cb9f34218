/*
 * Keeps this control at the origin and sized to its window, updating whenever the window resizes.
 */
using Godot;

namespace BirdGame.UI;

public partial class FillToWindow : Control
{
	public override void _Ready()
	{
		GetViewport().GetWindow().SizeChanged += OnSizeChanged;
		OnSizeChanged();
	}

	private void OnSizeChanged()
	{
		SetDeferred(PropertyName.GlobalPosition, Vector2.Zero);
		SetDeferred(PropertyName.Size, GetViewport().GetWindow().Size);
	}
}
