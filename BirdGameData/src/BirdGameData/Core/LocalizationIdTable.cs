using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;

namespace BirdGameData.Core;

/// <summary>
/// Maps the numeric text ids (LocalizationTableIds) to text slugs.
/// </summary>
[SerializedTypeId("LocalizationIdTable")]
public class LocalizationIdTable : Config
{
    [JsonProperty("ids")] public Dictionary<uint, string> Slugs { get; set; } = new();

    /// <summary>
    /// The slug of an id: from this table, else from the LocalizationTableIds member name with "__"
    /// read as ".", e.g. develop__total_value gives "develop.total_value". Null for 0 and for
    /// unknown ids.
    /// </summary>
    public string? GetSlug(uint id)
    {
        if (id == 0)
        {
            return null;
        }

        if (Slugs.TryGetValue(id, out var slug))
        {
            return slug;
        }

        var tableId = (LocalizationTableIds)id;
        return Enum.IsDefined(tableId) ? tableId.ToString().Replace("__", ".") : null;
    }
}
