/*
 * Saved form of one guidebook slot: a photo file name and a star count. It turns back into a
 * runtime entry by loading the photo from PhotographDb.
 */
using Godot;
using Newtonsoft.Json;

namespace BirdGameData.Serialization
{
    public record struct SerializedGuidebookEntry(
        [property: JsonProperty("photo")]
        string PhotoFileName,
        [property: JsonProperty("star_count")]
        int StarCount)
    {

        public GuidebookEntry Deserialize()
        {
            // Every deserialized entry is marked as having data.
            return new GuidebookEntry(
                HasData: true,
                Photograph: PhotographDb.GetPhotograph(PhotoFileName),
                StarCount: StarCount);
        }

    }
}
