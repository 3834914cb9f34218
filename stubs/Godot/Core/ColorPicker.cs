// Stand-in for the Godot engine's C# API: ColorPicker and ColorPickerButton (the colour is kept; picking one emits ColorChanged).
namespace Godot;

public partial class ColorPicker : VBoxContainer
{
    public event Action<Color> ColorChanged { add => AddSignalHandler(SignalName.ColorChanged, value); remove => RemoveSignalHandler(SignalName.ColorChanged, value); }

    /// <summary>The colour; setting it in code emits nothing, as in Godot.</summary>
    public Color Color { get; set; } = new(1, 1, 1, 1);

    public new partial class SignalName : VBoxContainer.SignalName
    {
        public static readonly StringName ColorChanged = "color_changed";
    }
}
