using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// CameraMode uses the same localization keys as HoldOrToggle.
/// </summary>
public enum CameraMode
{
    [EnumDescriptiveName("settings.hold_button_mode.hold")]
    Hold,
    [EnumDescriptiveName("settings.hold_button_mode.toggle")]
    Toggle,
    HoldRightClickToOpen = Hold
}
