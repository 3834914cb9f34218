/*
 * Stores guidebook progress in a form that can be written to JSON. It keeps two tables: one maps
 * each species-and-pose slot to its photo file name and star count, and the other maps points of
 * interest to photo file names. Reads go through an in-memory cache. On a cache miss, the stored
 * entry is deserialized, which loads its photograph through PhotographDb, and the result is
 * cached. Set writes to both the cache and the table and raises Changed. SetStarCountIgnoringPhoto
 * writes only to the cache, so a later ClearCache discards that edit.
 */
using Godot;
using System.Collections.Generic;
using WelteVik.Generated;
using System.Linq;
using BirdGameData.Core;
using System;
using Newtonsoft.Json;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization
{
    public class SerializedGuidebook
    {
        /// <summary>
        /// Not saved. Holds deserialized entries and edits made only in memory, keyed by
        /// GuidebookKey rather than by its serialized string.
        /// </summary>
        [JsonIgnore]
        private readonly Dictionary<GuidebookKey, GuidebookEntry?> _runtimeCache = new();

        /// <summary>
        /// Each key is the enum's integer value written as a decimal string, and each value is a
        /// photo file name that PhotographDb resolves later.
        /// </summary>
        [JsonProperty("point_of_interest_table")]
        public readonly Dictionary<string, string> PointOfInterestToPhotos = [];
        /// <summary>
        /// Keyed by GuidebookKey.Serialized(). A null value reads the same as a missing key.
        /// </summary>
        [JsonProperty("table")]
        public readonly Dictionary<string, SerializedGuidebookEntry?> SerializedTable = [];

        public void AddPointOfInterestPhoto(PointOfInterestEnum key, Photograph photograph)
        {
            // For example, an enum member with value 7 is stored under the key "7".
            // HasPointOfInterestPhoto builds its key the same way.
            int asInt = (int)key;
            PointOfInterestToPhotos[asInt.ToString()] = photograph.DesiredFileName;
            Changed?.Invoke();
        }

        public Photograph? GetPointOfInterestPhoto(PointOfInterestEnum key)
        {

            int asInt = (int)key;
            var assetId = PointOfInterestToPhotos.GetValueOrDefault(asInt.ToString());
            // If no photo was recorded, this returns null without asking PhotographDb.
            if (assetId == null)
            {
                return null;
            }

            return PhotographDb.GetPhotograph(assetId);

        }


        public GuidebookEntry? GetValueOrDefault(GuidebookKey guidebookKey) => PullThrough(guidebookKey);

        /// <summary>
        /// Checks the cache first, then the serialized table. A table miss caches nothing, so later
        /// lookups check the table again.
        /// </summary>
        private GuidebookEntry? PullThrough(GuidebookKey guidebookKey)
        {
            var alreadyInCache = _runtimeCache.GetValueOrDefault(guidebookKey);
            if (alreadyInCache.HasValue)
            {
                return alreadyInCache;
            }
            var alreadyInTable = SerializedTable.GetValueOrDefault(guidebookKey.Serialized());
            if (alreadyInTable.HasValue)
            {
                var deserialized = alreadyInTable.Value.Deserialize();
                // Caching here means the photograph for a key is looked up only once until
                // ClearCache or DebugClearEverything runs.
                _runtimeCache[guidebookKey] = deserialized;
                return deserialized;
            }

            return null;
        }

        public void DebugClearEverything()
        {
            // Clears all three stores, so nothing stale stays in the cache after the table is
            // emptied.
            _runtimeCache.Clear();
            SerializedTable.Clear();
            PointOfInterestToPhotos.Clear();
            Changed?.Invoke();
            LocalClient.Print($"Cleared entire guidebook");
        }

        public event Action? Changed;
        /// <summary>
        /// The table stays intact, so the next read deserializes again. Star counts set only in
        /// memory are lost.
        /// </summary>
        public void ClearCache()
        {
            _runtimeCache.Clear();
        }

        public void Set(GuidebookKey key, GuidebookEntry guidebookEntry)
        {
            LocalClient.Print($"Setting guidebook {key.Species} {key.Pose} to {guidebookEntry.Photograph.DesiredFileName}");

            // Updating both stores keeps the cache from masking the newly saved value.
            _runtimeCache[key] = guidebookEntry;
            SerializedTable[key.Serialized()] = guidebookEntry.ToSerialized();
            Changed?.Invoke();
        }

        /// <summary>
        /// Always replaces the photo but keeps the higher star count. For example, if the stored
        /// count is 3 and the new photo scores 1, the slot gets the new photo with 3 stars.
        /// </summary>
        public void SetPhoto(GuidebookKey key, ScoredPhoto scoredPhoto)
        {
            var entry = GetValueOrDefault(key);
            if (entry != null)
            {
                var newBestStarCount = Math.Max(entry.Value.StarCount, scoredPhoto.CalculateOwnStarCount(false));
                var newEntry = new GuidebookEntry(true, scoredPhoto.Photograph, newBestStarCount);
                Set(key, newEntry);
            }
            else
            {
                SetPhotoAndStarCount(key.Species, key.Pose, scoredPhoto);
            }
        }

        public void SetPhotoAndStarCount(BirdSpeciesEnum bird, GuidebookPose pose, ScoredPhoto scoredPhoto)
        {
            var key = new GuidebookKey(bird, pose);
            Set(key, new GuidebookEntry(true, scoredPhoto.Photograph, scoredPhoto.CalculateOwnStarCount(false)));
        }

        /// <summary>
        /// Only updates slots that already have an entry. A missing slot is left unwritten.
        /// </summary>
        public void SetStarCount(BirdSpecies bird, GuidebookPose pose, int starCount)
        {
            LocalClient.Print($"Guidebook Updated star count of {bird.BirdNameLocalized.TranslatedWithFallbackLocale()} {pose} to {starCount}");

            var key = new GuidebookKey(bird.UidAsEnum(), pose);
            var resultEntry = GetValueOrDefault(new GuidebookKey(bird.UidAsEnum(), pose));
            if (resultEntry != null)
            {
                var entry = resultEntry.Value;
                // Because the entry is a struct, this changes a local copy, and Set is what saves
                // it.
                entry.StarCount = starCount;
                Set(key, entry);
            }


        }

        /// <summary>
        /// Sets a slot's star count in memory only, keeping its photo if it has one. Used for a
        /// guidebook that shows star counts without being saved, such as the one replayed while
        /// developing.
        /// </summary>
        public void SetStarCountIgnoringPhoto(BirdSpeciesEnum bird, GuidebookPose pose, int starCount)
        {
            var key = new GuidebookKey(bird, pose);
            // An empty slot starts from a default entry, so the star count can be shown without a
            // photo. Nothing is added to SerializedTable.
            var entry = GetValueOrDefault(key) ?? default;
            _runtimeCache[key] = entry with { StarCount = starCount };
            Changed?.Invoke();
        }

        public GuidebookEntry? GetEntry(BirdSpeciesEnum bird, GuidebookPose pose)
        {
            return GetValueOrDefault(new GuidebookKey(bird, pose));
        }

        public int CountObtainedStarsForBird(BirdSpeciesEnum bird)
        {
            var sum = 0;
            foreach (var pose in SerializationConstants.GuidebookPoses())
            {
                // A missing slot counts as zero stars through the default entry.
                sum += GetEntry(bird, pose).GetValueOrDefault().StarCount;
            }
            return sum;
        }

        public int TotalPossibleStarsForBird()
        {
            // Allows three stars per pose. For example, four poses give 12.
            return SerializationConstants.GuidebookPoses().Count() * 3;
        }

        public bool HasPointOfInterestPhoto(PointOfInterestEnum uid)
        {
            return PointOfInterestToPhotos.ContainsKey(((int)uid).ToString());
        }

        public bool HasAtLeastOnePhotoForBird(BirdSpeciesEnum bird)
        {

            foreach (var pose in SerializationConstants.GuidebookPoses())
            {
                // A default entry for a missing slot has HasData false. So does a slot filled only
                // by SetStarCountIgnoringPhoto, so neither counts.
                var entry = GetEntry(bird, pose).GetValueOrDefault();
                if (entry.HasData)
                {
                    return true;
                }
            }

            return false;
        }



    }
}
