using Godot;

namespace BirdGame.Core;

/// <summary>
/// Simple FocusSink to be used as a focus target to take focus away from other controls when pressing Enter/Keypad_Enter
/// </summary>
public partial class FocusSink : Control
{
}
