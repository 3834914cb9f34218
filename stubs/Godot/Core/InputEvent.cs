// Stand-in for the Godot engine's C# API: InputEvent and its kinds (keys, mouse, joypad, actions).
namespace Godot;

public partial class InputEvent : Resource
{
    public int Device { get; set; }

    public virtual bool IsPressed() => false;

    public virtual bool IsEcho() => false;

    private protected virtual bool IsPressable => false;

    public virtual string AsText() => GetClass();

    /// <summary>Whether this event is one of the action's events (an InputEventAction matches by name).</summary>
    public bool IsAction(StringName action, bool exactMatch = false) => InputMap.EventIsAction(this, action, exactMatch);

    public bool IsActionPressed(StringName action, bool allowEcho = false, bool exactMatch = false) =>
        IsAction(action, exactMatch) && IsPressed() && (allowEcho || !IsEcho());

    public bool IsActionReleased(StringName action, bool exactMatch = false) =>
        IsAction(action, exactMatch) && IsPressable && !IsPressed();

    public float GetActionStrength(StringName action, bool exactMatch = false) =>
        IsAction(action, exactMatch) ? ActionStrength : 0f;

    private protected virtual float ActionStrength => IsPressed() ? 1f : 0f;

    /// <summary>Whether the two events are the same input (same key, button or axis), ignoring pressed state.</summary>
    public virtual bool IsMatch(InputEvent @event, bool exactMatch = true) => false;
}

public partial class InputEventFromWindow : InputEvent
{
}

public partial class InputEventWithModifiers : InputEventFromWindow
{
    public bool ShiftPressed { get; set; }

    public bool AltPressed { get; set; }

    public bool CtrlPressed { get; set; }

    public bool MetaPressed { get; set; }

    public KeyModifierMask GetModifiersMask() =>
        (ShiftPressed ? KeyModifierMask.MaskShift : 0) | (AltPressed ? KeyModifierMask.MaskAlt : 0)
        | (CtrlPressed ? KeyModifierMask.MaskCtrl : 0) | (MetaPressed ? KeyModifierMask.MaskMeta : 0);

    private protected bool ModifiersMatch(InputEventWithModifiers other) =>
        ShiftPressed == other.ShiftPressed && AltPressed == other.AltPressed && CtrlPressed == other.CtrlPressed
        && MetaPressed == other.MetaPressed;

    /// <summary>Exact: the same modifiers; else the other event holds at least this one's modifiers.</summary>
    private protected bool ModifiersMatch(InputEventWithModifiers other, bool exact) => exact
        ? ModifiersMatch(other)
        : (other.GetModifiersMask() & GetModifiersMask()) == GetModifiersMask();

    private protected string ModifiersText() =>
        (CtrlPressed ? "Ctrl+" : "") + (AltPressed ? "Alt+" : "") + (ShiftPressed ? "Shift+" : "") + (MetaPressed ? "Meta+" : "");
}

public partial class InputEventKey : InputEventWithModifiers
{
    public bool Pressed { get; set; }

    public Key Keycode { get; set; }

    public Key PhysicalKeycode { get; set; }

    public Key KeyLabel { get; set; }

    public long Unicode { get; set; }

    public bool Echo { get; set; }

    public override bool IsPressed() => Pressed;

    public override bool IsEcho() => Echo;

    private protected override bool IsPressable => true;

    /// <summary>The key this event means: its keycode, else its physical keycode, else its label.</summary>
    internal Key EffectiveKey => Keycode != Key.None ? Keycode : PhysicalKeycode != Key.None ? PhysicalKeycode : KeyLabel;

    /// <summary>
    /// Both events are reduced to one effective key and compared; Godot instead takes the first
    /// field set on the mapped event (keycode, then physical keycode, then key label) and compares
    /// the incoming event's same field.
    /// </summary>
    public override bool IsMatch(InputEvent @event, bool exactMatch = true) =>
        @event is InputEventKey key && key.EffectiveKey == EffectiveKey && ModifiersMatch(key, exactMatch);

    public override string AsText()
    {
        string key = OS.GetKeycodeString(EffectiveKey);
        if (Keycode == Key.None && PhysicalKeycode != Key.None)
            key += " (Physical)";
        return ModifiersText() + key;
    }
}

public partial class InputEventMouse : InputEventWithModifiers
{
    public Vector2 Position { get; set; }
}

public partial class InputEventMouseButton : InputEventMouse
{
    public MouseButton ButtonIndex { get; set; }

    public bool Pressed { get; set; }

    public bool DoubleClick { get; set; }

    public override bool IsPressed() => Pressed;

    private protected override bool IsPressable => true;

    public override bool IsMatch(InputEvent @event, bool exactMatch = true) =>
        @event is InputEventMouseButton button && button.ButtonIndex == ButtonIndex && ModifiersMatch(button, exactMatch);

    public override string AsText() => ModifiersText() + ButtonIndex switch
    {
        MouseButton.Left => "Left Mouse Button",
        MouseButton.Right => "Right Mouse Button",
        MouseButton.Middle => "Middle Mouse Button",
        MouseButton.WheelUp => "Mouse Wheel Up",
        MouseButton.WheelDown => "Mouse Wheel Down",
        MouseButton.WheelLeft => "Mouse Wheel Left",
        MouseButton.WheelRight => "Mouse Wheel Right",
        MouseButton.Xbutton1 => "Mouse Thumb Button 1",
        MouseButton.Xbutton2 => "Mouse Thumb Button 2",
        _ => $"Mouse Button {(long)ButtonIndex}",
    } + (DoubleClick ? " (Double Click)" : "");
}

public partial class InputEventMouseMotion : InputEventMouse
{
    public Vector2 Relative { get; set; }

    public Vector2 Velocity { get; set; }

    public Vector2 ScreenVelocity { get; set; }

    public override string AsText() => $"Mouse motion at position ({Position.X}, {Position.Y}) with velocity ({Velocity.X}, {Velocity.Y})";
}

public partial class InputEventJoypadButton : InputEvent
{
    public JoyButton ButtonIndex { get; set; }

    public bool Pressed { get; set; }

    public override bool IsPressed() => Pressed;

    private protected override bool IsPressable => true;

    public override bool IsMatch(InputEvent @event, bool exactMatch = true) =>
        @event is InputEventJoypadButton button && button.ButtonIndex == ButtonIndex;

    public override string AsText() => $"Joypad Button {(long)ButtonIndex}";
}

public partial class InputEventJoypadMotion : InputEvent
{
    public JoyAxis Axis { get; set; }

    public float AxisValue { get; set; }

    public override bool IsPressed() => Math.Abs(AxisValue) >= 0.5f;

    private protected override bool IsPressable => true;

    /// <summary>
    /// This is the raw absolute axis value, and IsPressed uses a fixed 0.5 threshold, so
    /// GetActionStrength and IsActionPressed on a joypad motion event ignore the action's deadzone
    /// here; Godot rescales against that deadzone, as Input.Update does in this stub.
    /// </summary>
    private protected override float ActionStrength => Math.Abs(AxisValue);

    public override bool IsMatch(InputEvent @event, bool exactMatch = true) =>
        @event is InputEventJoypadMotion motion && motion.Axis == Axis && Math.Sign(motion.AxisValue) == Math.Sign(AxisValue);

    public override string AsText() => $"Joypad Motion on Axis {(long)Axis} with Value {AxisValue:0.00}";
}

public partial class InputEventAction : InputEvent
{
    public StringName Action { get; set; } = "";

    public bool Pressed { get; set; }

    public float Strength { get; set; } = 1f;

    public override bool IsPressed() => Pressed;

    private protected override bool IsPressable => true;

    private protected override float ActionStrength => Pressed ? Strength : 0f;

    public override bool IsMatch(InputEvent @event, bool exactMatch = true) =>
        @event is InputEventAction action && action.Action == Action;

    public override string AsText() => $"InputEventAction : action={Action}, pressed=({Pressed})";
}
