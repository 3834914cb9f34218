/*
 * Two image file formats; Png is 0, so it is the default value.
 */
using WelteVikCore.Core;

namespace BirdGameData.Serialization;

public enum ImageFileFormat
{
    Png,
    WebP
}
