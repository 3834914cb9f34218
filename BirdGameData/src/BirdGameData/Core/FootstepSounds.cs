/*
 * Supplies footstep audio. A preload pass loads every walk and run stream. Each request then draws
 * from a per-kind list that is filled with the streams that loaded, shuffled, and emptied one pick
 * at a time. When a list runs dry it is refilled and reshuffled, so each loaded stream plays once
 * per round before any repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;
using Array = Godot.Collections.Array;
//source=FootstepSoundsGenerated.cs,config=FootstepSounds


namespace BirdGameData.Core;

/// <summary>
/// The deserialized version of a 'FootstepSounds' config
/// </summary>
[SerializedTypeId("FootstepSounds")]
public class FootstepSounds : Config, IHasPreloadStep
{
    /// <summary>
    /// Static, so one generator serves every instance and both of its lists.
    /// </summary>
    private static readonly NoiseBasedRng _localRandom = new (0);
    /// <summary>
    /// Per-instance lists of streams not yet drawn this round.
    /// </summary>
    private readonly List<AudioStream> _runCache = new();
    private readonly List<AudioStream> _walkCache = new();
    [JsonProperty("walk_sounds")] public ResourceReference<AudioStream>[] WalkSounds { get; set; } = System.Array.Empty<ResourceReference<AudioStream>>();
    [JsonProperty("run_sounds")] public ResourceReference<AudioStream>[] RunSounds { get; set; } = System.Array.Empty<ResourceReference<AudioStream>>();

    /// <inheritdoc cref="IHasPreloadStep.PreloadStep"/>
    public void PreloadStep()
    {
        foreach (var sound in WalkSounds)
        {
            sound.CachedResource.GetOrLoad();
        }
        foreach (var run in RunSounds)
        {
            run.CachedResource.GetOrLoad();
        }
    }
    
    /// <summary>Get a sound to play</summary>
    /// <param name="isSprinting">If True, returns a run sound; else returns a walk sound</param>
    public AudioStream? GetSound(bool isSprinting)
    {
        // Walk and run keep separate lists, so sprinting does not disturb the walk rotation.
        return isSprinting ? GetRandomItem(_runCache, RunSounds) : GetRandomItem(_walkCache, WalkSounds);
    }

    private AudioStream? GetRandomItem(List<AudioStream> cache, ResourceReference<AudioStream>[] sounds)
    {
        // An empty list means first use or a finished round. It is rebuilt from the references,
        // and any that fail to load are skipped.
        if (cache.Count == 0)
        {
            foreach (var sound in sounds)
            {
                var s = sound.CachedResource.GetOrLoadOrNull();
                if (s is not null)
                {
                    cache.Add(s);
                }
            }
            _localRandom.Shuffle(cache);
        }

        // Drawing from the end means RemoveAt shifts no elements. With no loadable sounds the list
        // stays empty, lastIndex is -1, and null is returned.
        var lastIndex = cache.Count - 1;
        if (!cache.IsValidIndex(lastIndex))
        {
            return null;
        }
        var item = cache[lastIndex];
        cache.RemoveAt(lastIndex);

        return item;
    }
}
