using WelteVikCore.Configuration;

namespace BirdGameData.Core;

/// <summary>
/// Sideways means no extra animation; the bird moves using its wings or legs.
/// </summary>
public enum BirdAnimation
{
    Idle,
    Fly,
    Soar,

    /// <summary>
    /// No extra animation for this bird. Moves along using wings or legs.
    /// </summary>
    Sideways,

    Flying = Fly,
    Soaring = Soar
}

public enum BirdEnd
{
    Head,
    Foot,
    Center,
    Feet = Foot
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
    EatSeeds,
    WalkAlongEdgeOfWater,
    BirdOfPrey,
    None,
    Unknown,

    /// <summary>
    /// Names the game's code uses for the animations above.
    /// </summary>
    Perch = DanceSittingStill,
    HoverInPlace = Hover,
    Soar = FlySoarAlongPath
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

    /// <summary>
    /// Any bird may use it, whatever perch types it supports.
    /// </summary>
    Wildcard,

    /// <summary>
    /// Names the game's code uses for seed hangouts, whose SecretId is the seed type.
    /// </summary>
    Seed = SeedTypeResource,
    SpawnZone = SeedTypeResource,
}

/// <summary>
/// Outcome of a translation lookup: a missing slug and a missing locale are reported separately.
/// </summary>
public enum TranslationResult
{
    Success,
    NoSlug,
    NoTranslationForLocale,
    Unknown,

    /// <summary>
    /// The game's code checks this for a text that could not be found.
    /// </summary>
    Failure = NoSlug
}
