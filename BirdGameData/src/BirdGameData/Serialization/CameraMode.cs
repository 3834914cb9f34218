using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// CameraMode uses the same localization keys as HoldOrToggle.
/// </summary>
public enum CameraMode
{
    /// <summary>
    /// The scope is open while the secondary action (right click) is held.
    /// </summary>
    [EnumDescriptiveName("settings.hold_button_mode.hold")]
    HoldRightClickToOpen,
    [EnumDescriptiveName("settings.hold_button_mode.toggle")]
    Toggle
}
