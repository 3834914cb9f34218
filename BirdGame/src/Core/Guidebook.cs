/*
 * Immutable records for guidebook spreads covering a point of interest, character, biome, bird or
 * point-of-interest index; each stores its owning GuidebookSection and implements
 * IGuidebookSpread.
 */
using BirdGame.DesktopUI;

namespace BirdGame.Core;

public record GuidebookSpreadPointOfInterest(
    GuidebookSection OwningSection,
    BirdGameData.Core.PointOfInterestConfig PointOfInterest
) : IGuidebookSpread;

public record GuidebookSpreadCharacter(
    GuidebookSection OwningSection
) : IGuidebookSpread;

public record GuidebookSpreadBiome(
    BirdGameData.Core.Biome Biome,
    GuidebookSection OwningSection
) : IGuidebookSpread;

/// <summary>
/// Besides the species, a bird spread keeps the biome it is listed under, so records with equal
/// species but different biomes compare unequal.
/// </summary>
public record GuidebookSpreadBird(
    BirdGameData.Core.BirdSpecies BirdSpecies,
    BirdGameData.Core.Biome OwningBiome,
    GuidebookSection OwningSection
) : IGuidebookSpread;

public record GuidebookSpreadPointOfInterestIndex(
    GuidebookSection OwningSection
) : IGuidebookSpread;
