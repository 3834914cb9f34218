/*
 * Defines a piece of cosmetic apparel (shirt, hat and so on) that the player can buy, with its
 * slot, texture, tint and functional scene. HasBeenBought and Grant read and write the save file's
 * purchased-cosmetics record, keyed by GetBuyableUid.
 */
using BirdGameData.Serialization;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Configuration;

namespace BirdGameData.Core;

[SerializedTypeId("CosmeticApparel")]
public class CosmeticApparel : Config, IBuyableCosmetic, ICosmeticConfig
{
    [JsonProperty("slot")] public ApparelSlot Slot { get; init; }

    [JsonProperty("functional_prefab")]
    public ResourceReference<PackedScene> FunctionalPrefab { get; init; } = new();

    [JsonProperty("name")] public LocalizedStringReference PlayerFacingNameLocalized { get; set; }

    #region ICosmeticConfig

    [JsonProperty("texture")]
    public ResourceReference<Texture2D> Texture { get; init; } = new();
    
    [JsonProperty("tint")] public SerializedColorRgba Tint { get; init; } = SerializedColorRgba.White;

    #endregion

    #region IBuyableCosmetic

    [JsonProperty("price")] public int Price { get; init; } = 1000;

    /// <summary>
    /// This is the key shared by HasBeenBought and Grant, so both look up the same save-file entry.
    /// </summary>
    public AnyConfigEnum GetBuyableUid() => (AnyConfigEnum)Uid();

    public bool HasBeenBought(SaveFile saveFile)
    {
        // Free items (price 0) count as owned without looking at the save file.
        if (Price == 0)
            return true;
        return saveFile.PurchasedCosmetics.HasBoughtApparel(GetBuyableUid());
    }

    /// <summary>
    /// Records the purchase without checking the price or whether the item was already owned.
    /// </summary>
    public void Grant(SaveFile saveFile)
    {
        saveFile.PurchasedCosmetics.GrantApparel(GetBuyableUid());
    }

    #endregion

    public LocalizedStringReference? GetNameLocalizedString()
    {
        return PlayerFacingNameLocalized;
    }
}
