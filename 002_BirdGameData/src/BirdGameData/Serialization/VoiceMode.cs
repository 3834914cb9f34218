using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// Explicit values are what gets stored and sent, so renaming a member is harmless but renumbering
/// it changes saved settings; the gap before AlwaysOff leaves room for more active modes.
/// </summary>
public enum VoiceMode
{
    /// <summary>
    /// Each attribute holds a localization key for the label, not the text shown.
    /// </summary>
    [EnumDescriptiveName("settings.voice_mode.always_on")] AlwaysOn = 0,
    [EnumDescriptiveName("settings.voice_mode.push_to_talk")] PushToTalk = 1,
    [EnumDescriptiveName("settings.voice_mode.toggle")] Toggle = 2,

    [EnumDescriptiveName("settings.voice_mode.always_off")] AlwaysOff = 10
}
