using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// Explicit values are what gets stored and sent, so renaming a member is harmless but renumbering
/// it changes saved settings; the gap before NotRecording leaves room for more active modes.
/// </summary>
public enum VoiceMode
{
    /// <summary>
    /// Each attribute holds a localization key for the label, not the text shown.
    /// </summary>
    [EnumDescriptiveName("settings.voice_mode.always_on")] AlwaysOn = 0,
    [EnumDescriptiveName("settings.voice_mode.push_to_talk")] PushToTalk = 1,
    [EnumDescriptiveName("settings.voice_mode.toggle")] PushToToggle = 2,
    /// <summary>
    /// Sends voice except while the push-to-talk key is held.
    /// </summary>
    [EnumDescriptiveName("settings.voice_mode.push_to_mute")] PushToMute = 3,

    /// <summary>
    /// The microphone is never recorded.
    /// </summary>
    [EnumDescriptiveName("settings.voice_mode.always_off")] NotRecording = 10,
    /// <summary>
    /// Nothing is recorded or sent.
    /// </summary>
    [EnumDescriptiveName("settings.voice_mode.deafen")] Deafen = 11
}
