/*
 * Groups cosmetic eyes, mouths and apparel into one pack, tied to a required DLC and a sort order.
 * Apparel is sorted once by price and then by name. The per-slot accessors filter that sorted list
 * and cache what they find. AllCosmeticIds joins every group into a single stream of raw ids.
 */
using BirdGameData.Serialization;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;

namespace BirdGameData.Core;

[SerializedTypeId("CosmeticCatalogue")]
public class CosmeticPack : Config
{
    [JsonProperty("name")] public LocalizedStringReference LocalizedName { get; set; }

    [JsonProperty("required_dlc")] public DlcEnum RequiredDlc { get; set; }

    [JsonProperty("sort_order")] public int SortOrder { get; init; } = 10;

    [JsonProperty("eyes")] public CosmeticEyeEnum[] Eyes { get; init; } = [];

    [JsonProperty("mouths")] public CosmeticMouthEnum[] Mouths { get; init; } = [];

    [JsonProperty("apparel")] public CosmeticApparelEnum[] Apparel { get; init; } = [];

    #region Functions

    public IEnumerable<CosmeticMouthEnum> MouthConfigs()
    {
        return Mouths;
    }

    public IEnumerable<CosmeticEyeEnum> EyeConfigs()
    {
        return Eyes;
    }

    /// <summary>
    /// This and the other per-slot caches are filled on the first call and are never reset here, so
    /// later edits to Apparel are not picked up.
    /// </summary>
    private CosmeticApparelEnum[] _cachedShirts = null!;

    public IEnumerable<CosmeticApparelEnum> ShirtConfigs()
    {
        // Filters the price-sorted list, so shirts keep the same order as SortedApparel.
        _cachedShirts ??= SortedApparel()
            .Where(a => a.ReadOrDefault().Slot is ApparelSlot.Shirt).ToArray();
        return _cachedShirts;
    }

    private CosmeticApparelEnum[] _sortedApparel = null!;

    /// <summary>
    /// Orders apparel by ascending price and breaks ties by ordinal name comparison. For example,
    /// prices 500 "b", 500 "a" and 200 "c" give the order c, a, b. Duplicate entries are kept.
    /// </summary>
    private IEnumerable<CosmeticApparelEnum> SortedApparel()
    {
        if (_sortedApparel is null)
        {
            // Reads each config so the sort can use its Price and InstanceInfo.Name. Afterwards
            // the list is turned back into enum ids.
            var list = Apparel.Select(a => a.ReadOrDefault()).ToList();
            list.Sort((a, b) =>
            {
                if (a.Price == b.Price)
                    return string.Compare(a.InstanceInfo.Name, b.InstanceInfo.Name, StringComparison.Ordinal);
                return a.Price.CompareTo(b.Price);
            });
            _sortedApparel = list.Select(a => a.UidAsEnum()).ToArray();
        }

        return _sortedApparel;
    }

    private CosmeticApparelEnum[] _cachedHats = null!;

    public IEnumerable<CosmeticApparelEnum> HatConfigs()
    {
        _cachedHats ??= SortedApparel()
            .Where(a => a.ReadOrDefault().Slot is ApparelSlot.Hat).ToArray();
        return _cachedHats;
    }

    private CosmeticApparelEnum[] _cachedCameras = null!;

    public IEnumerable<CosmeticApparelEnum> CameraConfigs()
    {
        _cachedCameras ??= SortedApparel()
            .Where(a => a.ReadOrDefault().Slot is ApparelSlot.Camera).ToArray();
        return _cachedCameras;
    }

    private CosmeticApparelEnum[] _cachedBinoculars = null!;

    public IEnumerable<CosmeticApparelEnum> BinocularConfigs()
    {
        _cachedBinoculars ??= SortedApparel()
            .Where(a => a.ReadOrDefault().Slot is ApparelSlot.Binoculars).ToArray();
        return _cachedBinoculars;
    }

    private CosmeticApparelEnum[] _cachedAccessories = null!;

    public IEnumerable<CosmeticApparelEnum> AccessoryConfigs()
    {
        _cachedAccessories ??= SortedApparel()
            .Where(a => a.ReadOrDefault().Slot is ApparelSlot.Accessory).ToArray();
        return _cachedAccessories;
    }

    /// <summary>
    /// Yields mouths, then eyes, then shirts, hats, cameras, binoculars and accessories, each cast
    /// to uint. Apparel whose slot matches none of those five filters is left out.
    /// </summary>
    public IEnumerable<uint> AllCosmeticIds()
    {
        foreach (var x in MouthConfigs()) yield return (uint)x;

        foreach (var x in EyeConfigs()) yield return (uint)x;

        foreach (var x in ShirtConfigs()) yield return (uint)x;

        foreach (var x in HatConfigs()) yield return (uint)x;

        foreach (var x in CameraConfigs()) yield return (uint)x;

        foreach (var x in BinocularConfigs()) yield return (uint)x;

        foreach (var x in AccessoryConfigs()) yield return (uint)x;
    }

    #endregion
}
