using Godot;
using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;

namespace BirdGameData.Core;

/// <summary>
/// Picks a random sound out of the given sound options to use for an
/// AudioStreamPlayer. This is commonly used in birds to have some variety
/// in their vocalizations.
/// </summary>
[SerializedTypeId("RandomizedSounds")]
public class RandomizedSounds : Config, IHasPreloadStep
{
    /// <summary>
    /// One generator seeded with 0 is shared by every instance, so all sound bundles draw from a
    /// single sequence.
    /// </summary>
    private static readonly NoiseBasedRng _localRandom = new NoiseBasedRng(0);

    [JsonProperty("sounds")] 
    public ResourceReference<AudioStream>[] Sounds { get; set; } = [];

    /// <summary>
    /// Gets a random sound out of the bundles sounds.
    /// </summary>
    public ResourceReference<AudioStream> GetSound()
    {
        // Sounds defaults to an empty array, so this can be asked to pick from no options.
        return _localRandom.GetRandomElementOrDefault(Sounds);
    }

    /// <summary>
    /// Simple preload step to load all the sounds. The sounds are wrapped
    /// in a <see cref="ResourceReference{T}"/>, which allows them to automatically instantiate
    /// (and possibly load), so all that is required is to poll the loaded sounds to make sure
    /// they are done loading.
    /// </summary>
    public void PreloadStep()
    {
        // Touching each cached resource starts its load now, so playback later does not stall on
        // first use.
        foreach (var resourceReference in Sounds)
        {
            resourceReference.CachedResource.GetOrLoad();
        }
    }
}
