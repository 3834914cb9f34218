/*
 * Keeps a label, a text field and a horizontal slider showing one value clamped to 0..1, and
 * raises ValueChanged when the user commits a change. Text submission, focus leaving the text
 * field and slider moves all go through SetValueWithCallback, which updates both controls and then
 * fires the event. SetValueNoCallback updates them without firing it, for values set from code.
 */
namespace BirdGame.Cosmetic;

using Godot;
using WelteVikGodot.Core;

public partial class ColorFieldSlider : Control
{
    private readonly CachedNode<Label> _label = new("LabelHolder/Label");
    private readonly CachedNode<LineEdit> _lineEdit = new("LineEdit");
    private readonly CachedNode<HSlider> _slider = new("Slider");
    private float _value;

    private Label Label => _label.Get(this);
    private LineEdit LineEdit => _lineEdit.Get(this);
    private HSlider Slider => _slider.Get(this);

    public event Action<float>? ValueChanged;

    public override void _Ready()
    {
        Slider.Show();
        LineEdit.Show();
        Slider.MinValue = 0;
        Slider.MaxValue = 1;
        Slider.Step = 0.01f;
        Slider.Rounded = false;
        LineEdit.TextSubmitted += text =>
        {
            if (float.TryParse(text, out var value))
            {
                SetValueWithCallback(value);
            }
        };
        // Leaving the field also commits, so typed text that is never submitted with Enter still
        // takes effect.
        LineEdit.FocusExited += () =>
        {
            if (float.TryParse(LineEdit.Text, out var value))
            {
                SetValueWithCallback(value);
            }
        };
        Slider.ValueChanged += value =>
        {
            SetValueWithCallback((float)value);
        };
    }

    public void SetTitle(string name) => Label.Text = name;
    public void OnValueChanged() => ValueChanged?.Invoke(_value);

    public void SetValueNoCallback(float newValue)
    {
        // Out-of-range input is clamped, e.g. 1.7 becomes 1 and shows as "1.00".
        newValue = Math.Clamp(newValue, 0, 1);
        LineEdit.Text = newValue.ToString("F2");
        // SetValueNoSignal stops the slider's ValueChanged handler from running again, so one
        // slider move fires the callback once instead of looping.
        Slider.SetValueNoSignal(newValue);
        _value = newValue;
    }

    private void SetValueWithCallback(float value)
    {
        SetValueNoCallback(value);
        OnValueChanged();
    }
}
