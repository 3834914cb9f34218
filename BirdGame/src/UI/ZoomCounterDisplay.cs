/*
 * Shows the current hotbar item's zoom as text like "4X" when that item has a scope, and plays a
 * sound pitched by zoom. _Process compares the item's target zoom with the last recorded value. On
 * a difference over 0.1 it records the new value, plays the sound if the label is visible, and
 * refreshes the text.
 */
using BirdGame.Core;
using BirdGame.Items;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class ZoomCounterDisplay : RichTextLabel {
	private readonly CachedNode<AudioStreamPlayer> _sound = new("Sound");
	
	private readonly ParentWorldOwner _worldOwner = new();
	private WorldState State => _worldOwner.State(this);
	private ClientItemWithScope? ScopedItemIfApplicable => State.Hotbar.CurrentItem as ClientItemWithScope;
	
	private float _currentZoomLevel = 0;
	private bool _hasInitialized = false;
	private Vector2 _startingPosition;

	public override void _Ready() {
		_startingPosition = Position;
		CallDeferred(MethodName.UpdateText);
	}
	
	public override void _Process(double delta) {
		if (ScopedItemIfApplicable is not null) {
			if (Math.Abs(ScopedItemIfApplicable.TargetZoomLevel - _currentZoomLevel) > 0.1f) {
				OnZoomChanged(ScopedItemIfApplicable.TargetZoomLevel);
			}
		}
	}
	
	private void OnZoomChanged(float newZoomLevel) {
		_currentZoomLevel = newZoomLevel;
		if (IsVisibleInTree()) {
			var player = _sound.Get(this);
			// For example, zoom 3 gives 2 + 4/8 = 2.5, and zoom 4 gives 2.625, which the next line
			// caps to 2.5.
			float pitch = 2.0f + ((newZoomLevel + 1) / 8.0f);
			pitch = Math.Min(pitch, 2.5f);
			player.PitchScale = pitch;
			player.Play();
		}
		UpdateText();
	}
	
	private void UpdateText() {
		if (ScopedItemIfApplicable is null) {
			return;
		}
	
		Text = $"{ScopedItemIfApplicable.DisplayedZoomLevel()}X";
		PivotOffset = Size / 2.0f;
	}
}
