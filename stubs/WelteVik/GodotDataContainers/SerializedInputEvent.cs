// Replaces the studio framework: a key, mouse or gamepad binding in a form that can be saved as JSON and compared.
using System;
using Godot;
using Newtonsoft.Json;
using WelteVikGodot.Core;

namespace WelteVikGodot.DataContainers;

public enum SerializedInputEventKind
{
    Key,
    MouseButton,
    JoypadButton,
    JoypadMotion,
}

/// <summary>
/// Code is the physical key code, mouse button, joypad button or joypad axis; AxisSign (-1 or 1)
/// is the direction of a joypad axis binding.
/// </summary>
public partial record struct SerializedInputEvent
{
    [JsonProperty("kind")] public SerializedInputEventKind Kind { get; set; }
    [JsonProperty("code")] public long Code { get; set; }
    [JsonProperty("axis_sign")] public int AxisSign { get; set; }

    /// <summary>
    /// The binding an event stands for, pressed or not (so both live input and the InputMap's
    /// bound events convert): a key, mouse button, joypad button, or joypad axis with its direction.
    /// Null for any other event (e.g. mouse motion) and for a key or axis event with no key or
    /// direction.
    /// </summary>
    public static SerializedInputEvent? FromInputEventNullable(InputEvent? inputEvent)
    {
        switch (inputEvent)
        {
            case InputEventKey key:
                var keycode = key.PhysicalKeycode != Key.None ? key.PhysicalKeycode : key.Keycode;
                return keycode == Key.None
                    ? null
                    : new SerializedInputEvent { Kind = SerializedInputEventKind.Key, Code = (long)keycode };
            case InputEventMouseButton mouse:
                return new SerializedInputEvent { Kind = SerializedInputEventKind.MouseButton, Code = (long)mouse.ButtonIndex };
            case InputEventJoypadButton button:
                return new SerializedInputEvent { Kind = SerializedInputEventKind.JoypadButton, Code = (long)button.ButtonIndex };
            case InputEventJoypadMotion motion when motion.AxisValue != 0:
                return new SerializedInputEvent
                {
                    Kind = SerializedInputEventKind.JoypadMotion,
                    Code = (long)motion.Axis,
                    AxisSign = Math.Sign(motion.AxisValue),
                };
            default:
                return null;
        }
    }

    /// <summary>An InputEvent for the InputMap that this binding stands for.</summary>
    public InputEvent ToInputEvent()
    {
        return Kind switch
        {
            SerializedInputEventKind.Key => new InputEventKey { PhysicalKeycode = (Key)Code },
            SerializedInputEventKind.MouseButton => new InputEventMouseButton { ButtonIndex = (MouseButton)Code },
            SerializedInputEventKind.JoypadButton => new InputEventJoypadButton { ButtonIndex = (JoyButton)Code },
            _ => new InputEventJoypadMotion { Axis = (JoyAxis)Code, AxisValue = AxisSign },
        };
    }

    /// <summary>Gamepad bindings match controller navigation; key and mouse bindings match every other mode.</summary>
    public bool MatchesInputMode(NavigationMode mode)
    {
        bool isGamepad = Kind is SerializedInputEventKind.JoypadButton or SerializedInputEventKind.JoypadMotion;
        return isGamepad == (mode == NavigationMode.Controller);
    }

    /// <summary>e.g. "Space", "Mouse Left", "Joypad A", "Joypad LeftY-".</summary>
    public string HumanReadableString()
    {
        return Kind switch
        {
            SerializedInputEventKind.Key => ((Key)Code).ToString(),
            SerializedInputEventKind.MouseButton => "Mouse " + (MouseButton)Code,
            SerializedInputEventKind.JoypadButton => "Joypad " + (JoyButton)Code,
            _ => "Joypad " + (JoyAxis)Code + (AxisSign < 0 ? "-" : "+"),
        };
    }
}
