// Stand-in for the Godot engine's C# API: Input, the state of actions, keys, buttons and the mouse, fed by delivered events.
namespace Godot;

public static partial class Input
{
    /// <summary>
    /// Only two of Godot's mouse modes exist in this stub; Godot also defines Hidden, Confined and
    /// ConfinedHidden.
    /// </summary>
    public enum MouseModeEnum : long
    {
        Visible = 0,
        Captured = 2,
    }

    private sealed class ActionState
    {
        public bool Pressed;
        public float Strength;
        public float RawStrength;
        public ulong PressedProcessFrame = ulong.MaxValue;
        public ulong ReleasedProcessFrame = ulong.MaxValue;
    }

    private static readonly Dictionary<StringName, ActionState> _actions = new();
    private static readonly HashSet<Key> _keys = new();
    private static readonly HashSet<Key> _physicalKeys = new();
    private static readonly HashSet<MouseButton> _mouseButtons = new();
    private static readonly Dictionary<(int, JoyButton), bool> _joyButtons = new();
    private static readonly Dictionary<(int, JoyAxis), float> _joyAxes = new();
    private static readonly Dictionary<int, string> _joypads = new();
    private static readonly Queue<InputEvent> _queue = new();
    private static Vector2 _lastMouseVelocity;
    private static Vector2 _lastMouseScreenVelocity;
    private static Vector2 _mousePosition;
    private static MouseModeEnum _mouseMode;

    public static MouseModeEnum MouseMode
    {
        get => _mouseMode;
        set => _mouseMode = value;
    }

    private static ulong Frame => Engine.ProcessFrames;

    /// <summary>Queues an event; the next SceneTree.Step updates the state and delivers it to the nodes.</summary>
    public static void ParseInputEvent(InputEvent @event)
    {
        lock (_queue)
            _queue.Enqueue(@event);
    }

    internal static InputEvent[] TakeQueued()
    {
        lock (_queue)
        {
            InputEvent[] events = _queue.ToArray();
            _queue.Clear();
            return events;
        }
    }

    /// <summary>Updates the pressed state of keys, buttons, axes and actions with a delivered event.</summary>
    internal static void Update(InputEvent @event)
    {
        switch (@event)
        {
            case InputEventKey key:
                SetFlag(_keys, key.Keycode, key.Pressed);
                SetFlag(_physicalKeys, key.PhysicalKeycode, key.Pressed);
                break;
            case InputEventMouseButton button:
                SetFlag(_mouseButtons, button.ButtonIndex, button.Pressed);
                _mousePosition = button.Position;
                break;
            case InputEventMouseMotion motion:
                _lastMouseVelocity = motion.Velocity;
                _lastMouseScreenVelocity = motion.ScreenVelocity;
                _mousePosition = motion.Position;
                break;
            case InputEventJoypadButton joyButton:
                _joyButtons[(joyButton.Device, joyButton.ButtonIndex)] = joyButton.Pressed;
                break;
            case InputEventJoypadMotion joyMotion:
                _joyAxes[(joyMotion.Device, joyMotion.Axis)] = joyMotion.AxisValue;
                break;
        }
        if (@event is InputEventAction action)
        {
            SetAction(action.Action, action.Pressed, action.Pressed ? action.Strength : 0f);
            return;
        }
        foreach (StringName name in InputMap.GetActions())
        {
            if (!InputMap.EventIsAction(@event, name))
                continue;
            bool pressed = @event.IsPressed();
            float strength = @event.GetActionStrength(name);
            if (@event is InputEventJoypadMotion motion)
            {
                float deadzone = InputMap.ActionGetDeadzone(name);
                pressed = Math.Abs(motion.AxisValue) >= deadzone;
                strength = pressed ? Math.Clamp((Math.Abs(motion.AxisValue) - deadzone) / (1f - deadzone), 0f, 1f) : 0f;
            }
            SetAction(name, pressed, strength);
        }
    }

    private static void SetFlag<T>(HashSet<T> set, T value, bool on)
    {
        if (on)
            set.Add(value);
        else
            set.Remove(value);
    }

    private static void SetAction(StringName action, bool pressed, float strength)
    {
        if (!_actions.TryGetValue(action, out ActionState? state))
            _actions[action] = state = new ActionState();
        if (pressed && !state.Pressed)
            state.PressedProcessFrame = Frame;
        if (!pressed && state.Pressed)
            state.ReleasedProcessFrame = Frame;
        state.Pressed = pressed;
        state.Strength = strength;
        state.RawStrength = strength;
    }

    /// <summary>
    /// In this stub exactMatch is ignored and an unknown action just gives false, whereas Godot
    /// applies exact modifier matching and reports an error for an action missing from the
    /// InputMap.
    /// </summary>
    public static bool IsActionPressed(StringName action, bool exactMatch = false) =>
        _actions.TryGetValue(action, out ActionState? state) && state.Pressed;

    /// <summary>
    /// Only the process frame is compared here; in Godot a call made during physics processing
    /// compares against the physics frame instead.
    /// </summary>
    public static bool IsActionJustPressed(StringName action, bool exactMatch = false) =>
        _actions.TryGetValue(action, out ActionState? state) && state.PressedProcessFrame == Frame;

    public static float GetActionStrength(StringName action, bool exactMatch = false) =>
        _actions.TryGetValue(action, out ActionState? state) ? state.Strength : 0f;

    public static string GetJoyName(int device) => _joypads.TryGetValue(device, out string? name) ? name : "";

    public static Vector2 GetLastMouseVelocity() => _lastMouseVelocity;

    public static Vector2 GetLastMouseScreenVelocity() => _lastMouseScreenVelocity;

    internal static Vector2 MousePosition => _mousePosition;
}
