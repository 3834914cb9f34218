using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

/// <summary>
/// A progress bar drawn with nine-patch art: the fill stretches across the background from the
/// left as Value goes from 0 to 1. Hiding the content leaves the empty background showing.
/// </summary>
public partial class NinePatchProgressBar : Control
{
    private readonly CachedNode<NinePatchRect> _fill = new("Fill");
    private float _value;

    /// <summary>
    /// The filled fraction, kept within 0 to 1.
    /// </summary>
    [Export]
    public float Value
    {
        get => _value;
        set
        {
            _value = Mathf.Clamp(value, 0f, 1f);
            UpdateFill();
        }
    }

    public override void _Ready()
    {
        Resized += UpdateFill;
        UpdateFill();
    }

    public void SetContentVisible(bool isVisible)
    {
        _fill.Get(this).Visible = isVisible;
    }

    private void UpdateFill()
    {
        if (!IsInsideTree())
        {
            return;
        }

        var fill = _fill.Get(this);
        fill.Position = Vector2.Zero;
        fill.Size = new Vector2(Size.X * _value, Size.Y);
    }
}
