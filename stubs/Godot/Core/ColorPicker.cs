// Stand-in for the Godot engine's C# API: ColorPicker and ColorPickerButton (the colour is kept; picking one emits ColorChanged).
namespace Godot;

public partial class ColorPicker : VBoxContainer
{
    public enum ColorModeType : long
    {
        Rgb = 0,
        Hsv = 1,
        Raw = 2,
        Okhsl = 3,
    }

    public enum PickerShapeType : long
    {
        HsvRectangle = 0,
        HsvWheel = 1,
        VhsCircle = 2,
        OkhslCircle = 3,
        None = 4,
    }

    private readonly List<Color> _presets = new();
    private readonly List<Color> _recentPresets = new();

    public event Action<Color> ColorChanged { add => AddSignalHandler(SignalName.ColorChanged, value); remove => RemoveSignalHandler(SignalName.ColorChanged, value); }
    public event Action<Color> PresetAdded { add => AddSignalHandler(SignalName.PresetAdded, value); remove => RemoveSignalHandler(SignalName.PresetAdded, value); }
    public event Action<Color> PresetRemoved { add => AddSignalHandler(SignalName.PresetRemoved, value); remove => RemoveSignalHandler(SignalName.PresetRemoved, value); }

    /// <summary>The colour; setting it in code emits nothing, as in Godot.</summary>
    public Color Color { get; set; } = new(1, 1, 1, 1);

    public bool EditAlpha { get; set; } = true;

    public ColorModeType ColorMode { get; set; }

    public bool DeferredMode { get; set; }

    public PickerShapeType PickerShape { get; set; }

    public bool CanAddSwatches { get; set; } = true;

    public bool SamplerVisible { get; set; } = true;

    public bool ColorModesVisible { get; set; } = true;

    public bool SlidersVisible { get; set; } = true;

    public bool HexVisible { get; set; } = true;

    public bool PresetsVisible { get; set; } = true;

    /// <summary>Picks a colour as the user would: sets it and emits ColorChanged.</summary>
    public void PickColor(Color color)
    {
        Color = EditAlpha ? color : new Color(color.R, color.G, color.B, Color.A);
        EmitSignal(SignalName.ColorChanged, Color);
    }

    public void AddPreset(Color color)
    {
        if (_presets.Contains(color))
            return;
        _presets.Add(color);
        EmitSignal(SignalName.PresetAdded, color);
    }

    public void ErasePreset(Color color)
    {
        if (_presets.Remove(color))
            EmitSignal(SignalName.PresetRemoved, color);
    }

    public Color[] GetPresets() => _presets.ToArray();

    public void AddRecentPreset(Color color)
    {
        _recentPresets.Remove(color);
        _recentPresets.Insert(0, color);
    }

    public void EraseRecentPreset(Color color) => _recentPresets.Remove(color);

    public Color[] GetRecentPresets() => _recentPresets.ToArray();

    public new partial class PropertyName : VBoxContainer.PropertyName
    {
        public static readonly StringName Color = "color";
    }

    public new partial class SignalName : VBoxContainer.SignalName
    {
        public static readonly StringName ColorChanged = "color_changed";
        public static readonly StringName PresetAdded = "preset_added";
        public static readonly StringName PresetRemoved = "preset_removed";
    }
}

public partial class ColorPickerButton : Button
{
    private readonly PopupPanel _popup = new() { Name = "_popup" };
    private readonly ColorPicker _picker = new() { Name = "_picker" };

    public ColorPickerButton()
    {
        _popup.AddChild(_picker);
        _picker.ColorChanged += color =>
        {
            Color = color;
            EmitSignal(SignalName.ColorChanged, color);
        };
        Pressed += () =>
        {
            _picker.Color = Color;
            EmitSignal(SignalName.PickerCreated);
            _popup.Popup();
        };
        _popup.PopupHide += () => EmitSignal(SignalName.PopupClosed);
    }

    public event Action<Color> ColorChanged { add => AddSignalHandler(SignalName.ColorChanged, value); remove => RemoveSignalHandler(SignalName.ColorChanged, value); }
    public event Action PopupClosed { add => AddSignalHandler(SignalName.PopupClosed, value); remove => RemoveSignalHandler(SignalName.PopupClosed, value); }
    public event Action PickerCreated { add => AddSignalHandler(SignalName.PickerCreated, value); remove => RemoveSignalHandler(SignalName.PickerCreated, value); }

    public Color Color { get; set; } = new(0, 0, 0, 1);

    public bool EditAlpha
    {
        get => _picker.EditAlpha;
        set => _picker.EditAlpha = value;
    }

    public ColorPicker GetPicker() => _picker;

    public PopupPanel GetPopup() => _popup;

    public new partial class SignalName : Button.SignalName
    {
        public static readonly StringName ColorChanged = "color_changed";
        public static readonly StringName PopupClosed = "popup_closed";
        public static readonly StringName PickerCreated = "picker_created";
    }
}
