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
    /// <summary>
    /// Sends voice except while the push-to-talk key is held.
    /// </summary>
    [EnumDescriptiveName("settings.voice_mode.push_to_mute")] PushToMute = 3,

    [EnumDescriptiveName("settings.voice_mode.always_off")] AlwaysOff = 10,

    /// <summary>
    /// Names the game's code uses for the modes above.
    /// </summary>
    PushToToggle = Toggle,
    ToggleVoiceActivationDetection = AlwaysOn,
    Deafen = AlwaysOff,
    NotRecording = AlwaysOff
}
