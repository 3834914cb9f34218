using Newtonsoft.Json;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// Names of developed photos, oldest first.
/// </summary>
public class CameraRoll
{
    [JsonProperty("content")]
    public List<string> Content { get; set; } = [];

    /// <summary>
    /// Developing keeps the roll to its newest photos.
    /// </summary>
    public const int MaxPhotos = 50;

    /// <summary>
    /// Adds a newly developed photo. A photo already in the roll is not added twice. The oldest
    /// photos beyond MaxPhotos are dropped, also when the roll was filled past it by other means.
    /// </summary>
    public void AddPhoto(Photograph photograph)
    {
        if (!Content.Contains(photograph.DesiredFileName))
        {
            Content.Add(photograph.DesiredFileName);
        }

        if (Content.Count > MaxPhotos)
        {
            Content.RemoveRange(0, Content.Count - MaxPhotos);
        }
    }

    /// <summary>
    /// Puts a photo back into the roll as its newest entry, e.g. one taken out of the guidebook.
    /// </summary>
    public void ForceAddPhoto(Photograph photograph)
    {
        ForceAddPhotoByName(photograph.DesiredFileName);
    }

    public void ForceAddPhotoByName(string photoName)
    {
        Content.Remove(photoName);
        Content.Add(photoName);
    }

    public void DebugClearEverything()
    {
        Content.Clear();
        LocalClient.Print("Cleared entire camera roll");
    }
}
