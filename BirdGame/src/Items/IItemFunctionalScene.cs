namespace BirdGame.Items;

/// <summary>
/// An item model that changes with the item's combinatoric config (which seed, which bird's
/// whistle, which biome's totem). ItemIdExtensions.InstantiateModel applies it right after making
/// the model.
/// </summary>
public interface IItemFunctionalScene
{
    void ApplyCombinatoricConfig(uint combinatoricConfigId);
}
