using WelteVikCore.Core;
using WelteVikCore.Core.Misc;

namespace BirdGameData.Serialization;

/// <summary>
/// Png is first, so it is the default value.
/// </summary>
public enum ImageFileFormat
{
    Png,
    WebP
}
