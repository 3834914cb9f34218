using System.Diagnostics.CodeAnalysis;
using WelteVik.Generated;

namespace BirdGameData.Core;

/// <summary>
/// Describes something that a bird can sit on.
/// </summary>
/// <param name="Type">What type of thing does this describe?</param>
/// <param name="SecretId">Depending on what type this is, the UID will be associated with different kinds of game objects.</param>
public readonly record struct PerchPointDescriptor(PerchPointDescriptorType Type, uint SecretId)
{
    /// <summary>
    /// A place that any bird may use.
    /// </summary>
    public static PerchPointDescriptor Wildcard { get; } = new(PerchPointDescriptorType.Wildcard, 0);

    /// <summary>
    /// Reinterprets SecretId as a seed type only for seed descriptors; any other descriptor type
    /// yields None rather than a meaningless cast.
    /// </summary>
    public SeedTypeEnum GetSeedTypeIfApplicable()
    {
        if (Type == PerchPointDescriptorType.SeedTypeResource)
        {
            return ((SeedTypeEnum)SecretId);
        }

        return SeedTypeEnum.None;
    }

    /// <summary>
    /// Mirror of the seed lookup: only perch point type descriptors map SecretId onto
    /// PerchPointTypeEnum.
    /// </summary>
    public PerchPointTypeEnum GetPerchPointTypeIfApplicable()
    {
        if (Type == PerchPointDescriptorType.PerchPointTypeResource)
        {
            return ((PerchPointTypeEnum)SecretId);
        }

        return PerchPointTypeEnum.None;
    }
}
