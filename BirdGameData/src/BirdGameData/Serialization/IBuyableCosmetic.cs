using WelteVik.Generated;

namespace BirdGameData.Serialization;

/// <summary>
/// Implementers must report their price, their uid, whether they have been bought, and how to grant
/// themselves on a save file.
/// </summary>
public interface IBuyableCosmetic
{
    int Price { get; }

    /// <summary>
    /// The AnyConfigEnum for this item's ID.
    /// </summary>
    AnyConfigEnum GetBuyableUid();

    bool HasBeenBought(SaveFile saveFile);
    void Grant(SaveFile saveFile);
}
