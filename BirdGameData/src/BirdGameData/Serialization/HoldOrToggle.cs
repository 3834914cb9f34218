/*
 * Hold-or-toggle choice with descriptive-name keys; Hold is 0, so it is the default.
 */
using WelteVikCore.Core;

namespace BirdGameData.Serialization;

public enum HoldOrToggle
{
    [EnumDescriptiveName("settings.hold_button_mode.hold")]
    Hold,
    [EnumDescriptiveName("settings.hold_button_mode.toggle")]
    Toggle
}
