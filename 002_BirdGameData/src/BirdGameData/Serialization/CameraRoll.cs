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
    /// Adds a newly developed photo. A photo already in the roll is not added twice.
    /// </summary>
    public void AddPhoto(Photograph photograph)
    {
        if (!Content.Contains(photograph.DesiredFileName))
        {
            Content.Add(photograph.DesiredFileName);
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
