/*
 * Pairs a horizontal slider with a text field so that either one can set a float value. It keeps
 * the two displays in step and reports every assigned value through one event. Setup sets the
 * range and starting value and can be called again; the field and slider handlers are attached
 * only on the first call. The hover flags from both children combine into one hovered state.
 */
using System;
using BirdGameData.Serialization;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;


public partial class SecretSlider : Control
{
    private readonly CachedNode<LineEdit> _lineEdit = new ("LineEdit");
    private readonly CachedNode<HSlider> _slider = new ("Slider");
    
    private bool _isLineEditHovered;
    private bool _isSliderHovered;
    /// <summary>
    /// Stops the submit and value-changed handlers from being attached again when Setup is called
    /// more than once.
    /// </summary>
    private bool _hasSetupOnce;
    
    public event Action<float>? ValueAssigned;
    
    public HSlider GodotSlider => _slider.Get(this);
    private LineEdit LineEdit => _lineEdit.Get(this);

    public override void _EnterTree()
    {
        GodotSlider.MouseEntered += MouseEnteredSlider;
        GodotSlider.MouseExited += MouseExitedSlider;
        LineEdit.MouseEntered += MouseEnteredLineEdit;
        LineEdit.MouseExited += MouseExitedLineEdit;
    }

    private void MouseExitedLineEdit() => _isLineEditHovered = false;

    private void MouseEnteredLineEdit() => _isLineEditHovered = true;

    private void MouseExitedSlider() => _isSliderHovered = false;

    private void MouseEnteredSlider() => _isSliderHovered = true;

    public override void _ExitTree()
    {
        // Clears every listener along with the hover hooks, so after the control re-enters the
        // tree a caller must call SetCallable again to receive values.
        ValueAssigned = null;
        GodotSlider.MouseEntered -= MouseEnteredSlider;
        GodotSlider.MouseExited -= MouseExitedSlider;
        LineEdit.MouseEntered -= MouseEnteredLineEdit;
        LineEdit.MouseExited -= MouseExitedLineEdit;
    }

    public void Setup(SliderValues sliderValues)
    {
        GodotSlider.MinValue = sliderValues.Min;
        GodotSlider.MaxValue = sliderValues.Max;
        GodotSlider.Step = sliderValues.Step;
        GodotSlider.Rounded = sliderValues.RoundToWholeNumbers;
        // On the first Setup the handlers below are not attached yet, so this starting value
        // raises no ValueAssigned. On later calls, a changed value fires the slider handler and is
        // reported.
        GodotSlider.Value = sliderValues.StartingValue;
        LineEdit.Text = Stringified(sliderValues.StartingValue);
        
        if (_hasSetupOnce == false)
        {
            LineEdit.TextSubmitted += text =>
            {
                // Parsing ignores the current culture and accepts thousands separators and
                // exponents. For example, "1,250.5" with a maximum of 1000 parses to 1250.5,
                // clamps to 1000 and shows "1000.00", or "1000" when rounded. Text that won't
                // parse changes nothing and stays in the field.
                if (float.TryParse(text,
                        System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                        System.Globalization.CultureInfo.InvariantCulture, out float parsedValue))
                {
                    float clampedValue = ClampedToBounds(parsedValue);
                    ValueAssigned?.Invoke(clampedValue);
                    GodotSlider.SetValue(clampedValue);
                    LineEdit.Text = Stringified(clampedValue);
                }
            };
            
            // Any change to the slider value, such as dragging, rewrites the field text and
            // reports the value.
            GodotSlider.ValueChanged += value =>
            {
                LineEdit.Text = Stringified((float)value);
                ValueAssigned?.Invoke((float)value);
            };
            
            _hasSetupOnce = true;
        }
    }

    private float ClampedToBounds(float givenValue)
    {
        return float.Clamp(givenValue, (float)GodotSlider.MinValue, (float)GodotSlider.MaxValue);
    }

    private string Stringified(float givenValue)
    {
        // Shows two decimals normally and none when the slider rounds to whole numbers, so 3.14159
        // shows as "3.14" or as "3".
        string format = "F2";
        if (GodotSlider.Rounded) format = "F0";
        
        return givenValue.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
    }

    public bool IsHovered() => _isSliderHovered || _isLineEditHovered;

    /// <summary>
    /// Replaces every current listener with this one alone, so repeated calls don't stack handlers.
    /// </summary>
    public void SetCallable(Action<float> onValueAssigned)
    {
        ValueAssigned = null;
        ValueAssigned += onValueAssigned;
    }
}
