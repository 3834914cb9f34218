namespace BirdGameData.Serialization;

/// <summary>
/// A guidebook slot as the game uses it: the photo and its star count. The default value has no data.
/// </summary>
public record struct GuidebookEntry(bool HasData, Photograph Photograph, int StarCount)
{
    public SerializedGuidebookEntry ToSerialized() => new(Photograph.DesiredFileName, StarCount);
}
