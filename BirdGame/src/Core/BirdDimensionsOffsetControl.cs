/*
 * A labeled debug control that turns slider drags into offset callbacks, offers a reset button and
 * shows a live value each frame. Callers must call Initialize to supply the label text and the
 * apply, reset and read callbacks. Until then, drags and resets do nothing and the value reads
 * "null".
 */
using BirdGame.Birds;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using System;

namespace BirdGame.Core;

public partial class BirdDimensionsOffsetControl : Control
{
    public BoolProvider ShouldBeVisible { get; } = new(true);

    private readonly CachedNode<Label> _label = new("VStack/Label");
    private readonly CachedNode<Button> _resetButton = new("ResetButton");
    private readonly CachedNode<DragSlider> _slider = new("Slider");
    private readonly CachedNode<Label> _value = new("VStack/Value");

    private Action<Vector2>? _applyOffset;
    private Func<object>? _getValue;
    private Action? _resetValue;

    public void Initialize(string name, Action<Vector2> applyOffset, Action resetValue, Func<object> getValue)
    {
        _applyOffset = applyOffset;
        _resetValue = resetValue;
        _label.Get(this).Text = name;
        _getValue = getValue;
    }

    public override void _EnterTree()
    {
        _slider.Get(this).Dragged += OnDrag;
        _resetButton.Get(this).Pressed += Reset;
    }

    public override void _Process(double delta)
    {
        // Shows "null" both before Initialize and when the getter itself returns null.
        _value.Get(this).Text = _getValue?.Invoke()?.ToString() ?? "null";
        // Reassigned every frame, so any change to Visible made elsewhere is overwritten on the
        // next tick.
        Visible = ShouldBeVisible;
    }

    private void Reset()
    {
        _resetValue?.Invoke();
    }

    private void OnDrag(Vector2 dragValue)
    {
        _applyOffset?.Invoke(dragValue);
    }
}
