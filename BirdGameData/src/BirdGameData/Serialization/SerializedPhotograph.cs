/*
 * The stored form of a photograph: its encoded image, metadata, and the birds, points of interest
 * and players recorded in it. CreatePhotograph decodes the image and builds a Photograph under the
 * given file name. It then copies in each list that is present.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BirdGameData.Serialization
{
    public record struct SerializedPhotograph(
        [property: JsonProperty("image")]
        SerializedImage SerializedImage,
        [property: JsonProperty("photo_metadata")]
        PhotoData PhotoMetadata,
        [property: JsonProperty("birds")]
        BirdDescriptionWrapper[] Birds,
        [property: JsonProperty("points_of_interest")]
        PointOfInterestDescription[] PointsOfInterest,
        [property: JsonProperty("players")]
        string[] Players
        )
    {
        public Photograph CreatePhotograph(string filenameWithoutExtension)
        {
            var photo = new Photograph(
                image: SerializedImage.ReadImage(),
                metadata: PhotoMetadata,
                fileName: filenameWithoutExtension);
            // Arrays missing from the JSON deserialize as null, so each one is checked before it
            // is copied into the photo.
            if (Birds != null)
            {
                photo.AddSeveralBirds(Birds);
            }

            if (PointsOfInterest != null)
            {
                photo.PointsOfInterest.AddRange(PointsOfInterest);
            }

            if (Players != null)
            {
                photo.Players.AddRange(Players);
            }

            return photo;
        }

    }
}
