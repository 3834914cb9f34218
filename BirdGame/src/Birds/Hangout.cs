/*
 * Base for places birds can go. It stores an id, a position and a perch descriptor, optional biome
 * tags, a smell score clamped to -5..5, the host-side occupants and a random point sampler.
 * Compatibility with a species is decided by perch type and biome overlap, and wildcards widen the
 * match. Subclasses decide how a bird joins and when the place is full. Adding or removing an
 * occupant raises the HostBirdJoined or HostBirdLeft event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BirdGame.BirdAi;
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Birds;

public abstract class Hangout
{
    public event Action HostBirdJoined;
    public event Action HostBirdLeft;
    
    
    private const int MinimumSmell = -5;
    private const int MaximumSmell = 5;

    private readonly HashSet<BiomeEnum> _biomes = [];
    private Func<NoiseBasedRng, Vector3> _sampleFunction;
    protected readonly HashSet<BirdBrainHost> HostOccupants = [];
    protected bool IsBiomeAgnostic;

    protected Hangout(uint id, Vector3 canonicalPosition, PerchPointDescriptor perchDescriptor)
    {
        Id = id;
        CanonicalPosition = canonicalPosition;
        PerchDescriptor = perchDescriptor;
    }

    public float Smell { get; private set; }

    public PerchPointDescriptor PerchDescriptor
    {
        get;
    }

    public uint Id { get; }
    public Vector3 CanonicalPosition { get; }

    /// <summary>
    /// Maps smell from -5..5 onto 0..1; for example, Smell 0 gives (0+5)/10 = 0.5 and Smell -5
    /// gives 0.
    /// </summary>
    public float NormalizedSmell => (Smell - MinimumSmell) / (MaximumSmell - MinimumSmell);

    /// <summary>
    /// Biome-agnostic hangouts ignore new biome tags.
    /// </summary>
    public void AddBiomeAssociation(Biome biome)
    {
        if (IsBiomeAgnostic)
        {
            return;
        }

        _biomes.Add(biome.UidAsEnum());
    }

    public bool HasSpecificBiome()
    {
        return _biomes.Count > 0;
    }

    public bool IsAssociatedWithBiome(Biome biome, bool allowWildcard)
    {
        if (IsBiomeAgnostic)
        {
            return true;
        }

        // With wildcards allowed, a hangout with no biome tags matches any biome.
        if (allowWildcard && _biomes.Count == 0)
        {
            return true;
        }

        return _biomes.Contains((BiomeEnum)biome.Uid());
    }

    public abstract void HostJoin(WorldState state, int birdId);

    public abstract bool IsFull(WorldState state);

    public bool IsCompatibleWithBird(BirdSpecies species, bool allowWildcards)
    {
        // With wildcards, a wildcard perch or a species that lists no perch types matches any
        // perch. Likewise, an untagged hangout, a species with no preferred biomes, or an agnostic
        // hangout matches any biome. Without wildcards, both perch and biome must match directly.
        var canContainAnyPerch = allowWildcards && (PerchDescriptor.Type == PerchPointDescriptorType.Wildcard || species.SupportedPerchTypes().Length == 0);

        var canContainAnyBiome = allowWildcards && (_biomes.Count == 0 || species.PreferredBiomes.Length == 0 || IsBiomeAgnostic);

        var containsPerchDescriptor = canContainAnyPerch || species.SupportedPerchTypes().Contains(PerchDescriptor);

        // Without wildcards, a species with no preferred biomes never passes this test.
        var containsBiome = canContainAnyBiome || species.PreferredBiomes.Length != 0 &&
                            _biomes.Overlaps(species.PreferredBiomes);

        return containsPerchDescriptor && containsBiome;
    }

    public override string ToString()
    {
        return $"{GetType().Name} {Id}";
    }

    public void ApplyStink(float amount)
    {
        ApplyGoodSmell(-amount);
    }

    public void ApplyGoodSmell(float amount)
    {
        // Zero is skipped; other amounts are added and then clamped, so a smell of 4 plus 3
        // becomes 5.
        if (amount == 0)
        {
            return;
        }

        Smell += amount;
        Smell = Math.Clamp(Smell, MinimumSmell, MaximumSmell);
    }

    public void UpdateSmell(float dt)
    {
        // Smell decays toward zero at 3 per unit of dt and snaps to zero once it is within one
        // step. For example, smell 0.1 with dt 0.1 gives amount 0.3; smell becomes -0.2, and since
        // |-0.2| <= 0.3 it is set to 0 instead of overshooting.
        var amount = dt * 3f;
        if (Smell > 0)
        {
            Smell -= amount;
        }
        else if (Smell < 0)
        {
            Smell += amount;
        }

        if (Mathf.Abs(Smell) <= amount)
        {
            Smell = 0;
        }
    }

    public void OnBirdJoin(BirdBrainHost birdBrainHost)
    {
        // The HashSet ignores a repeated add, but the join event still fires.
        HostOccupants.Add(birdBrainHost);
        HostBirdJoined?.Invoke();
    }

    public void HostOnBirdLeave(BirdBrainHost birdBrainHost)
    {
        HostOccupants.Remove(birdBrainHost);
        HostBirdLeft?.Invoke();
    }

    public int CountOccupantsOfSameSpecies(BirdSpecies species)
    {
        var count = 0;
        foreach (var occupant in HostOccupants)
        {
            if (occupant.Species == species)
            {
                count++;
            }
        }

        return count;
    }

    public int CountOccupantsOfOtherSpecies(BirdSpecies species)
    {
        var count = 0;
        foreach (var occupant in HostOccupants)
        {
            if (occupant.Species != species)
            {
                count++;
            }
        }

        return count;
    }

    public string DebugBiomeNames()
    {
        var sb = new StringBuilder();
        foreach (var biome in _biomes)
        {
            sb.Append(biome.Read()?.BiomeNameLocalized.TranslatedWithFallbackLocale() ?? "null");
            sb.Append(", ");
        }

        return sb.ToString();
    }

    public Vector3? GetRandomPoint(NoiseBasedRng random)
    {
        // Logs an error and returns null when no sampler is set, for example after
        // ClearSampleFunction.
        if (_sampleFunction == null)
        {
            LocalClient.Error($"{this} is missing a sample function");
            return null;
        }

        return _sampleFunction(random);
    }

    public Vector3 GetRandomPointOrDefault(NoiseBasedRng random, Vector3 defaultValue)
    {
        // Falls back silently to the given default when no sampler is set.
        if (_sampleFunction == null)
        {
            return defaultValue;
        }

        return _sampleFunction(random);
    }

    public void SetSampleFunction(Func<NoiseBasedRng, Vector3> sampleFunction)
    {
        _sampleFunction = sampleFunction;
    }

    public void ClearSampleFunction()
    {
        _sampleFunction = null;
    }

    public int HostCountOccupants()
    {
        return HostOccupants.Count;
    }
}
