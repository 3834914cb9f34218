/*
 * Three window modes, each tagged with a descriptive-name key; their values run from 0 to 2 in
 * declaration order.
 */
using WelteVikCore.Core;

namespace BirdGameData.Serialization;

public enum FullscreenMode
{
    [EnumDescriptiveName("settings.window_mode.windowed")]
    Windowed,
    [EnumDescriptiveName("settings.window_mode.windowed_fullscreen")]
    WindowedFullscreen,
    [EnumDescriptiveName("settings.window_mode.fullscreen")]
    Fullscreen,
}
