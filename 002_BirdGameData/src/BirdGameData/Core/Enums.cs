using WelteVikCore.Configuration;

namespace BirdGameData.Core;

/// <summary>
/// Sideways means no extra animation; the bird moves using its wings or legs.
/// </summary>
public enum BirdAnimation
{
    IdleGround,
    Flapping,
    Soar,

    /// <summary>
    /// No extra animation for this bird. Moves along using wings or legs.
    /// </summary>
    Sideways
}

public enum BirdEnd
{
    Head,
    Foot,
    Center
}

public enum BirdHangoutAnimation
{
    DanceSittingStill,
    Hop,
    Hover,
    PeckWood,
    Waddle,
    Swim,
    FlySoarAlongPath,
    EatSeeds
}

/// <summary>
/// Unspecified is first, so it is the default value of this enum.
/// </summary>
public enum BirdSex
{
    Unspecified,
    Male,
    Female,
}

/// <summary>
/// Indicates that this object is valid for cosmetic usage.
/// Cosmetics get their colors presented to players as "alt texture" options
/// </summary>
public interface ICosmeticConfig
{
    LocalizedStringReference? GetNameLocalizedString();
}

public enum LeftOrRight
{
    Left,
    Right
}

/// <summary>
/// Names the kind of resource a perch point descriptor refers to.
/// </summary>
public enum PerchPointDescriptorType
{
    PerchPointTypeResource,
    SeedTypeResource,
}

/// <summary>
/// Outcome of a translation lookup: a missing slug and a missing locale are reported separately.
/// </summary>
public enum TranslationResult
{
    Success,
    NoSlug,
    NoTranslationForLocale,
    Unknown
}
