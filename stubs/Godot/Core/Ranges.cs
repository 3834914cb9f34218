// Stand-in for the Godot engine's C# API: Range and its controls (sliders, scroll bars, progress bars, spin boxes).
namespace Godot;

public partial class Range : Control
{
    /// <summary>
    /// Value snaps, clamps and signals as Godot's Range does. The scroll bar, progress bar and spin
    /// box subclasses are bare Ranges here, with no drawing or input of their own, unlike Godot's.
    /// </summary>
    private double _min;
    private double _max = 100;
    private double _step = 1;
    private double _page;
    private double _value;

    public event Action<double> ValueChanged { add => AddSignalHandler(SignalName.ValueChanged, value); remove => RemoveSignalHandler(SignalName.ValueChanged, value); }

    public double MinValue
    {
        get => _min;
        set
        {
            _min = value;
            SetValueNoSignal(_value);
            EmitSignal(SignalName.Changed);
        }
    }

    public double MaxValue
    {
        get => _max;
        set
        {
            _max = value;
            SetValueNoSignal(_value);
            EmitSignal(SignalName.Changed);
        }
    }

    public double Step
    {
        get => _step;
        set
        {
            _step = value;
            EmitSignal(SignalName.Changed);
        }
    }

    public double Page
    {
        get => _page;
        set
        {
            _page = value;
            SetValueNoSignal(_value);
            EmitSignal(SignalName.Changed);
        }
    }

    public bool Rounded { get; set; }

    public bool AllowGreater { get; set; }

    public bool AllowLesser { get; set; }

    /// <summary>The value, snapped to Step and clamped to the range; a change emits ValueChanged.</summary>
    public double Value
    {
        get => _value;
        set
        {
            double old = _value;
            SetValueNoSignal(value);
            if (_value != old)
            {
                _ValueChanged(_value);
                EmitSignal(SignalName.ValueChanged, _value);
            }
        }
    }

    public void SetValue(double value) => Value = value;

    public void SetValueNoSignal(double value)
    {
        if (_step > 0)
            value = Math.Round((value - _min) / _step) * _step + _min;
        if (Rounded)
            value = Math.Round(value);
        if (!AllowGreater && value > _max - _page)
            value = _max - _page;
        if (!AllowLesser && value < _min)
            value = _min;
        _value = value;
    }

    public virtual void _ValueChanged(double newValue)
    {
    }

    public new partial class SignalName : Control.SignalName
    {
        public static readonly StringName ValueChanged = "value_changed";
        public static readonly StringName Changed = "changed";
    }
}

public partial class Slider : Range
{
    public Slider()
    {
        FocusMode = FocusModeEnum.All;
    }

    public bool Editable { get; set; } = true;

    /// <summary>ui_left/ui_down lower and ui_right/ui_up raise the value by a step, as Godot's sliders do.</summary>
    internal override bool BuiltInGuiInput(InputEvent @event)
    {
        // Only keyboard actions move the value here; Godot's sliders also react to mouse clicks,
        // drags and the wheel.
        if (!Editable || !@event.IsPressed())
            return base.BuiltInGuiInput(@event);
        double step = Step > 0 ? Step : (MaxValue - MinValue) / 16;
        bool vertical = this is VSlider;
        if (@event.IsAction(vertical ? "ui_down" : "ui_left"))
        {
            Value -= step;
            return true;
        }
        if (@event.IsAction(vertical ? "ui_up" : "ui_right"))
        {
            Value += step;
            return true;
        }
        return base.BuiltInGuiInput(@event);
    }
}

public partial class HSlider : Slider
{
}

public partial class VSlider : Slider
{
}

public partial class ScrollBar : Range
{
}

public partial class HScrollBar : ScrollBar
{
}

public partial class VScrollBar : ScrollBar
{
}

public partial class ProgressBar : Range
{
}

public partial class SpinBox : Range
{
    public SpinBox()
    {
        FocusMode = FocusModeEnum.All;
    }
}
