/*
 * Collects the bird species from the configuration server that report they can spawn, sorts them
 * by translated name with an invariant-culture comparison, and caches the array at construction.
 * Level queries filter that cached, sorted list by shared biomes, and name lookups search it by
 * substring. An empty cache is rebuilt on the next sorted-list request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public class AllBirdData
{
    private BirdSpecies[] _cachedBirds;

    public AllBirdData()
    {
        _cachedBirds = BuildBirdList();
    }

    private BirdSpecies[] BuildBirdList()
    {
        List<BirdSpecies> birdSpecies = new();
        foreach (var otherBird in ConfigServer.Instance.GetAllInstancesOfType<BirdSpecies>())
        {
            if (otherBird.CanSpawn())
            {
                birdSpecies.Add(otherBird);
            }
        }

        birdSpecies.Sort((a, b) =>
            String.Compare(a.BirdNameLocalized.TranslatedWithFallbackLocale(), b.BirdNameLocalized.TranslatedWithFallbackLocale(), StringComparison.InvariantCulture));

        return birdSpecies.ToArray();
    }

    public BirdSpecies[] AllBirdSpeciesInEntireGameSorted()
    {
        // An empty cache triggers a rebuild on every call, so this keeps retrying until a build
        // yields at least one species.
        if (_cachedBirds.Length == 0)
        {
            _cachedBirds = BuildBirdList();
        }

        return _cachedBirds;
    }

    public IEnumerable<BirdSpecies> AllBirdSpeciesSortedForLevel(LevelEnum level)
    {
        var readLevel = level.ReadOrDefault();
        foreach (var birdSpecies in AllBirdSpeciesInEntireGameSorted())
        {
            // A species is kept when any of its preferred biomes is among the level's biomes; the
            // sorted order carries through because results are yielded lazily in cache order.
            if (birdSpecies.PreferredBiomes.Intersect(readLevel.Biomes).Any())
            {
                yield return birdSpecies;
            }
        }
    }

    public BirdSpecies FindMatchingSpecies(string query)
    {
        List<BirdSpecies> matching = new();
        foreach (var species in _cachedBirds)
        {
            // Only the name is stripped of spaces and lowercased, not the query: "Blue Jay"
            // becomes "bluejay", so "jay" matches but "Jay" or "blue jay" does not.
            if (species.BirdNameLocalized.TranslatedWithFallbackLocale().Content.Replace(" ", "").ToLower().Contains(query))
            {
                matching.Add(species);
            }
        }

        if (matching.Count == 0)
        {
            LocalClient.Error($"No matching bird species for: {query}");
            return null;
        }

        if (matching.Count == 1)
        {
            return matching.First();
        }
        
        LocalClient.Error($"Ambiguous bird name `{query}`, could be any of: {string.Join(", ", matching.Select(a => a.BirdNameLocalized.TranslatedWithFallbackLocale()))}");
        return null;
        
    }

    public IEnumerable<SeedType> AllSeedTypes() => ConfigServer.Instance.GetAllInstancesOfType<SeedType>();

}
