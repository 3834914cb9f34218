// Stand-in for the controller-icons addon: its autoload (input type tracking, event-to-icon-path conversion).
using System;
using Godot;

namespace ControllerIcons;

public enum InputType
{
    KeyboardMouse = 0,
    Gamepad = 1,
}

/// <summary>
/// The addon's autoload. It names the icon of an input event by a path like "key/e", "mouse/left" or "joypad/a",
/// and tells its listeners which kind of device was used last.
/// </summary>
public static partial class CI
{
    /// <summary>input type (an <see cref="InputType"/>), controller (a joypad device index).</summary>
    public static event Action<int, int> InputTypeChanged;

    /// <summary>
    /// Nothing in this class ever sets it, so it stays KeyboardMouse. The addon, unlike this stub,
    /// switches it to the kind of device whose input came last.
    /// </summary>
    public static InputType LastInputType { get; private set; } = InputType.KeyboardMouse;

    private static int _lastController;

    /// <summary>Makes every icon redraw, by raising InputTypeChanged with the current input type.</summary>
    public static void refresh()
    {
        InputTypeChanged?.Invoke((int)LastInputType, _lastController);
    }

    /// <summary>The icon path of an input event, or "" if the addon has no icon for it.</summary>
    public static string ConvertEventToPath(InputEvent inputEvent) => inputEvent switch
    {
        InputEventKey key => KeyPath(key.Keycode != Key.None ? key.Keycode : key.PhysicalKeycode),
        InputEventMouseButton mouseButton => MouseButtonPath(mouseButton.ButtonIndex),
        InputEventJoypadButton joypadButton => JoypadButtonPath(joypadButton.ButtonIndex),
        InputEventJoypadMotion joypadMotion => JoypadAxisPath(joypadMotion.Axis),
        _ => "",
    };

    private static string KeyPath(Key key)
    {
        var name = key switch
        {
            Key.None => "",
            Key.Escape => "esc",
            Key.Tab => "tab",
            Key.Backspace => "backspace_alt",
            Key.Enter => "enter_alt",
            Key.KpEnter => "enter_tall",
            Key.Insert => "insert",
            Key.Delete => "del",
            Key.Print => "print_screen",
            Key.Home => "home",
            Key.End => "end",
            Key.Left => "arrow_left",
            Key.Up => "arrow_up",
            Key.Right => "arrow_right",
            Key.Down => "arrow_down",
            Key.Pageup => "page_up",
            Key.Pagedown => "page_down",
            Key.Shift => "shift_alt",
            Key.Ctrl => "ctrl",
            Key.Meta => "meta",
            Key.Alt => "alt",
            Key.Capslock => "caps_lock",
            Key.Numlock => "num_lock",
            Key.Space => "space",
            Key.Apostrophe => "apostrophe",
            Key.Comma => "comma",
            Key.Minus or Key.KpSubtract => "minus",
            Key.Period or Key.KpPeriod => "period",
            Key.Slash or Key.KpDivide => "slash",
            Key.Semicolon => "semicolon",
            Key.Equal => "equals",
            Key.Bracketleft => "bracket_left",
            Key.Bracketright => "bracket_right",
            Key.Backslash => "slash",
            Key.Quoteleft => "tilda",
            Key.Asterisk or Key.KpMultiply => "asterisk",
            Key.KpAdd => "plus_tall",
            >= Key.Kp0 and <= Key.Kp9 => ((int)(key - Key.Kp0)).ToString(),
            _ => OS.GetKeycodeString(key).ToLowerInvariant(),
        };
        return name.Length == 0 ? "" : "key/" + name;
    }

    private static string MouseButtonPath(MouseButton button) => button switch
    {
        MouseButton.Left => "mouse/left",
        MouseButton.Right => "mouse/right",
        MouseButton.Middle => "mouse/middle",
        MouseButton.WheelUp => "mouse/wheel_up",
        MouseButton.WheelDown => "mouse/wheel_down",
        MouseButton.Xbutton1 => "mouse/side_down",
        MouseButton.Xbutton2 => "mouse/side_up",
        _ => "mouse/sample",
    };

    private static string JoypadButtonPath(JoyButton button) => button switch
    {
        JoyButton.A => "joypad/a",
        JoyButton.B => "joypad/b",
        JoyButton.X => "joypad/x",
        JoyButton.Y => "joypad/y",
        JoyButton.LeftShoulder => "joypad/lb",
        JoyButton.RightShoulder => "joypad/rb",
        JoyButton.LeftStick => "joypad/l_stick_click",
        JoyButton.RightStick => "joypad/r_stick_click",
        JoyButton.Back => "joypad/select",
        JoyButton.Start => "joypad/start",
        JoyButton.DpadUp => "joypad/dpad_up",
        JoyButton.DpadDown => "joypad/dpad_down",
        JoyButton.DpadLeft => "joypad/dpad_left",
        JoyButton.DpadRight => "joypad/dpad_right",
        JoyButton.Guide => "joypad/home",
        JoyButton.Misc1 => "joypad/share",
        _ => "",
    };

    private static string JoypadAxisPath(JoyAxis axis) => axis switch
    {
        JoyAxis.LeftX or JoyAxis.LeftY => "joypad/l_stick",
        JoyAxis.RightX or JoyAxis.RightY => "joypad/r_stick",
        JoyAxis.TriggerLeft => "joypad/lt",
        JoyAxis.TriggerRight => "joypad/rt",
        _ => "",
    };
}
