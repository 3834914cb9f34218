using Newtonsoft.Json;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// Photos the player pinned to scrapbook slots, by slot index. A slot may hold null once cleared.
/// </summary>
public class Scrapbook
{
    [JsonProperty("content")]
    public Dictionary<int, string?> Content { get; set; } = new();

    public event Action? OnChanged;

    public void SetPhoto(int index, Photograph photograph)
    {
        Content[index] = photograph.DesiredFileName;
        OnChanged?.Invoke();
    }

    public IEnumerable<string> AllPhotoNames()
    {
        return Content.OrderBy(a => a.Key).Select(a => a.Value).OfType<string>();
    }

    public void DebugClearEverything()
    {
        Content.Clear();
        OnChanged?.Invoke();
        LocalClient.Print("Cleared entire scrapbook");
    }
}
