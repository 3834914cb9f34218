/*
 * Keeps a player's lasting sighting record, serialized with Json.NET. It holds per-species counts
 * of all sightings and of shiny sightings, keyed by the species' numeric uid, plus a set of points
 * of interest seen. Counters start at zero and only grow through the increment methods. The debug
 * clear, which empties all three collections, is the only way to remove entries.
 */
using Newtonsoft.Json;
using WelteVik.Generated;

namespace BirdGameData.Serialization
{
    public class History
    {
        [JsonProperty("shiny_sightings")] public readonly Dictionary<uint, int> ShinySightings = new();
        [JsonProperty("total_sightings")] public readonly Dictionary<uint, int> TotalSightings = new();

        [JsonProperty("point_of_interest_sightings")]
        private HashSet<uint> _pointOfInterestSightings = new HashSet<uint>();

        public int NumberOfBirdSightings(Core.BirdSpecies bird) => TotalSightings.GetValueOrDefault(bird.Uid());

        public void IncrementNumberOfSightings(Core.BirdSpecies bird)
        {
            // Seeds a zero entry on a species' first sighting, so the increment below yields 1
            // rather than throwing on a missing key.
            TotalSightings.TryAdd(bird.Uid(), 0);

            TotalSightings[bird.Uid()]++;
        }

        public void DebugClearEverything()
        {
            TotalSightings.Clear();
            ShinySightings.Clear();
            _pointOfInterestSightings.Clear();
            WelteVikGodot.Core.LocalClient.Print("Cleared entire history");
        }

        public void IncrementNumberOfShinySightings(Core.BirdSpecies bird)
        {
            ShinySightings.TryAdd(bird.Uid(), 0);
            ShinySightings[bird.Uid()]++;
        }

        public int NumberOfShinyBirdSightings(Core.BirdSpecies bird) => ShinySightings.GetValueOrDefault(bird.Uid());

        /// <summary>
        /// Counts distinct species with at least one sighting, not the sum of the sighting counts.
        /// </summary>
        public int CountAllBirdsEverSeen() => TotalSightings.Keys.Count();

        public int CountAllShiniesEverSeen() => ShinySightings.Keys.Count();

        public bool HasSeenBirdSpecies(BirdSpeciesEnum species) => TotalSightings.ContainsKey((uint)species);

        public bool HasSeenBirdSpeciesShiny(BirdSpeciesEnum species) => ShinySightings.ContainsKey((uint)species);

        public void MarkSeenPointOfInterest(PointOfInterestEnum config)
        {
            _pointOfInterestSightings.Add(config.AsUint());
        }

        public bool HasSeenPointOfInterest(PointOfInterestEnum config)
        {
            return _pointOfInterestSightings.Contains(
                config.AsUint());
        }
    }
}
