/*
 * Keeps the set of unlocked biomes so it can be written to JSON. Marking a biome adds it, and
 * reading returns the live set rather than a copy.
 */
using System.Collections.Generic;
using WelteVik.Generated;
using Newtonsoft.Json;

namespace BirdGameData.Serialization
{
    public class SerializedProgression
    {
        public void MarkBiomeUnlocked(BiomeEnum biomeEnum)
        {
            _unlockedBiomes.Add(biomeEnum);
        }

        public IEnumerable<BiomeEnum> UnlockedBiomes()
        {
            return _unlockedBiomes;
        }

        public void DebugClear()
        {
            _unlockedBiomes.Clear();
        }

        [JsonProperty("unlocked_biomes")]
        private HashSet<BiomeEnum> _unlockedBiomes = [];
    }
}
