// Stand-in for the Godot engine's C# API: InputMap, the actions and their events (Godot's built-in ui_* actions and project.godot's [input]).
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Godot;

public static partial class InputMap
{
    private sealed class ActionEntry
    {
        public float Deadzone = 0.5f;
        public readonly List<InputEvent> Events = new();
    }

    private static readonly Dictionary<StringName, ActionEntry> _actions = new();

    static InputMap() => LoadFromProjectSettings();

    /// <summary>
    /// Only a subset of Godot's built-in ui_* actions, several with fewer events; Godot also
    /// defines clipboard, undo, text-editing, graph and file-dialog actions among others.
    /// </summary>
    private static void AddBuiltIns()
    {
        AddBuiltIn("ui_accept", Keys(Key.Enter, Key.KpEnter, Key.Space), Joy(JoyButton.A));
        AddBuiltIn("ui_select", Keys(Key.Space), Joy(JoyButton.Y));
        AddBuiltIn("ui_cancel", Keys(Key.Escape), Joy(JoyButton.B));
        AddBuiltIn("ui_focus_next", Keys(Key.Tab));
        AddBuiltIn("ui_focus_prev", new[] { new InputEventKey { Keycode = Key.Tab, ShiftPressed = true, Device = -1 } });
        AddBuiltIn("ui_left", Keys(Key.Left), Joy(JoyButton.DpadLeft), Axis(JoyAxis.LeftX, -1f));
        AddBuiltIn("ui_right", Keys(Key.Right), Joy(JoyButton.DpadRight), Axis(JoyAxis.LeftX, 1f));
        AddBuiltIn("ui_up", Keys(Key.Up), Joy(JoyButton.DpadUp), Axis(JoyAxis.LeftY, -1f));
        AddBuiltIn("ui_down", Keys(Key.Down), Joy(JoyButton.DpadDown), Axis(JoyAxis.LeftY, 1f));
        AddBuiltIn("ui_page_up", Keys(Key.Pageup));
        AddBuiltIn("ui_page_down", Keys(Key.Pagedown));
        AddBuiltIn("ui_home", Keys(Key.Home));
        AddBuiltIn("ui_end", Keys(Key.End));
        AddBuiltIn("ui_text_submit", Keys(Key.Enter, Key.KpEnter));
        AddBuiltIn("ui_text_backspace", Keys(Key.Backspace));
        AddBuiltIn("ui_text_delete", Keys(Key.Delete));
        AddBuiltIn("ui_text_caret_left", Keys(Key.Left));
        AddBuiltIn("ui_text_caret_right", Keys(Key.Right));
    }

    private static InputEvent[] Keys(params Key[] keys) => keys.Select(k => (InputEvent)new InputEventKey { Keycode = k, Device = -1 }).ToArray();

    private static InputEvent Joy(JoyButton button) => new InputEventJoypadButton { ButtonIndex = button, Device = -1 };

    private static InputEvent Axis(JoyAxis axis, float value) => new InputEventJoypadMotion { Axis = axis, AxisValue = value, Device = -1 };

    private static void AddBuiltIn(string action, InputEvent[] keys, params InputEvent[] others)
    {
        AddAction(action);
        foreach (InputEvent @event in keys.Concat(others))
            ActionAddEvent(action, @event);
    }

    public static bool HasAction(StringName action) => _actions.ContainsKey(action);

    public static Collections.Array<StringName> GetActions() => new(_actions.Keys);

    /// <summary>
    /// An action that already exists is left unchanged without a message, whereas Godot reports an
    /// error.
    /// </summary>
    public static void AddAction(StringName action, float deadzone = 0.5f)
    {
        if (!_actions.ContainsKey(action))
            _actions[action] = new ActionEntry { Deadzone = deadzone };
    }

    /// <summary>
    /// An unknown action gives 0.5 here; Godot reports an error and returns 0.
    /// </summary>
    public static float ActionGetDeadzone(StringName action) => _actions.TryGetValue(action, out ActionEntry? entry) ? entry.Deadzone : 0.5f;

    public static void ActionAddEvent(StringName action, InputEvent @event)
    {
        if (!_actions.TryGetValue(action, out ActionEntry? entry))
        {
            GD.PushError($"Request for nonexistent InputMap action '{action}'.");
            return;
        }
        if (!entry.Events.Any(e => e.IsMatch(@event)))
            entry.Events.Add(@event);
    }

    /// <summary>
    /// An unknown action is ignored silently; Godot reports an error.
    /// </summary>
    public static void ActionEraseEvents(StringName action)
    {
        if (_actions.TryGetValue(action, out ActionEntry? entry))
            entry.Events.Clear();
    }

    public static Collections.Array<InputEvent> ActionGetEvents(StringName action) =>
        _actions.TryGetValue(action, out ActionEntry? entry) ? new(entry.Events) : new();

    /// <summary>
    /// An action missing from the map gives false here without the error Godot reports.
    /// </summary>
    public static bool EventIsAction(InputEvent @event, StringName action, bool exactMatch = false)
    {
        if (@event is InputEventAction named)
            return named.Action == action;
        return _actions.TryGetValue(action, out ActionEntry? entry)
               && entry.Events.Any(e => (e.Device == -1 || e.Device == @event.Device) && e.IsMatch(@event, exactMatch));
    }

    /// <summary>Resets the map to Godot's built-in actions and the [input] section of project.godot.</summary>
    public static void LoadFromProjectSettings()
    {
        _actions.Clear();
        AddBuiltIns();
        // Godot builds the map from ProjectSettings' input/ entries; this stub reads the text of
        // project.godot directly, and only key, mouse-button, joypad-button and joypad-motion
        // events survive ParseEvent.
        foreach (var (action, deadzone, events) in ProjectActions())
        {
            _actions[action] = new ActionEntry { Deadzone = deadzone };
            foreach (InputEvent @event in events)
                ActionAddEvent(action, @event);
        }
    }

    private static readonly Regex _object = new(@"Object\((InputEvent\w+),(.*?)\)", RegexOptions.Singleline);
    private static readonly Regex _property = new(@"""(\w+)"":\s*([^,]+)");

    /// <summary>The actions of project.godot's [input] section: name={ "deadzone": d, "events": [Object(InputEventKey, ...), ...] }.</summary>
    private static IEnumerable<(string Action, float Deadzone, List<InputEvent> Events)> ProjectActions()
    {
        string file = ProjectSettings.GlobalizePath("res://project.godot");
        if (!File.Exists(file))
            yield break;
        bool inInput = false;
        string? pending = null;
        foreach (string rawLine in File.ReadLines(file))
        {
            string line = rawLine.Trim();
            if (pending == null)
            {
                if (line.StartsWith('['))
                {
                    inInput = line == "[input]";
                    continue;
                }
                if (!inInput || line.Length == 0 || line.StartsWith(';'))
                    continue;
                pending = line;
            }
            else
                pending += " " + line;
            if (pending.Count(c => c == '{') > pending.Count(c => c == '}'))
                continue;
            string entry = pending;
            pending = null;
            int equals = entry.IndexOf('=');
            if (equals <= 0)
                continue;
            string action = entry[..equals].Trim().Trim('"');
            string value = entry[(equals + 1)..];
            Match deadzone = Regex.Match(value, @"""deadzone"":\s*([0-9.]+)");
            var events = _object.Matches(value).Select(m => ParseEvent(m.Groups[1].Value, m.Groups[2].Value)).OfType<InputEvent>().ToList();
            yield return (action, deadzone.Success ? float.Parse(deadzone.Groups[1].Value, CultureInfo.InvariantCulture) : 0.5f, events);
        }
    }

    private static InputEvent? ParseEvent(string type, string properties)
    {
        var values = _property.Matches(properties).ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim());
        long Int(string name) => values.TryGetValue(name, out string? v) && long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : 0;
        float Float(string name) => values.TryGetValue(name, out string? v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;
        bool Bool(string name) => values.TryGetValue(name, out string? v) && v == "true";
        InputEvent? @event = type switch
        {
            "InputEventKey" => new InputEventKey
            {
                Keycode = (Key)Int("keycode"), PhysicalKeycode = (Key)Int("physical_keycode"), KeyLabel = (Key)Int("key_label"),
                Unicode = Int("unicode"), ShiftPressed = Bool("shift_pressed"), CtrlPressed = Bool("ctrl_pressed"),
                AltPressed = Bool("alt_pressed"), MetaPressed = Bool("meta_pressed"),
            },
            "InputEventMouseButton" => new InputEventMouseButton
            {
                ButtonIndex = (MouseButton)Int("button_index"), ShiftPressed = Bool("shift_pressed"), CtrlPressed = Bool("ctrl_pressed"),
                AltPressed = Bool("alt_pressed"), MetaPressed = Bool("meta_pressed"),
            },
            "InputEventJoypadButton" => new InputEventJoypadButton { ButtonIndex = (JoyButton)Int("button_index") },
            "InputEventJoypadMotion" => new InputEventJoypadMotion { Axis = (JoyAxis)Int("axis"), AxisValue = Float("axis_value") },
            _ => null,
        };
        if (@event != null)
            @event.Device = values.ContainsKey("device") ? (int)Int("device") : -1;
        return @event;
    }
}
