using System.Linq;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;

namespace BirdGame.UI;

/// <summary>
/// A biome's shop: one ShopButton per item sold there, to buy and equip it. Items tied to a biome
/// are sold in that biome only: its warp totem, the whistles of its birds and the seeds its birds
/// like; everything else is sold everywhere. Opened without a biome, it sells everything.
/// </summary>
public partial class ShopPopup : PopupController, ITooltipOwner
{
    private readonly CachedPackedScene<ShopButton> _shopButtonPrefab = new("res://Scenes/UI/ShopButton.tscn");
    private readonly CachedNode<Container> _items = new("Panel/VBox/ScrollContainer/Items");
    private readonly CachedNode<Label> _title = new("Panel/VBox/Title");
    private readonly CachedNode<SecretTooltip> _tooltip = new("Tooltip");
    private ShopButton? _firstButton;
    private bool _hasStocked;

    public SecretTooltip Tooltip => _tooltip.Get(this);

    public void RequestTooltip(Rect2Provider position, string richText)
    {
        Tooltip.SetTextAndPosition(position, richText);
    }

    /// <summary>
    /// Stocks the shop with the items sold in this biome.
    /// </summary>
    public void SetBiome(BiomeEnum biome)
    {
        var biomeName = biome.Read()?.BiomeNameLocalized.Translated(CoreState.SerializedState.Settings.Locale);
        Stock(item => IsSoldIn(item, biome), biomeName is null ? null : (string)biomeName);
    }

    protected override void OnPopupOpened()
    {
        if (!_hasStocked)
        {
            Stock(_ => true, null);
        }
    }

    public override Control? GetDefaultFocusNode() => _firstButton?.MainButton;

    private void Stock(System.Func<ItemId, bool> isSold, string? biomeName)
    {
        _hasStocked = true;
        var shopName = (string)CoreState.Translated("shop.name");
        _title.Get(this).Text = biomeName is null ? shopName : $"{shopName}: {biomeName}";

        var items = _items.Get(this);
        items.QueueFreeAllChildren();
        _firstButton = null;
        foreach (var item in Inventory.AllPossibleItemsSorted().Where(isSold))
        {
            var button = _shopButtonPrefab.LoadAndInstantiate();
            // Added before it is initialized, as the guidebook's inventory page does.
            items.AddChild(button);
            button.Initialize(item, true);
            _firstButton ??= button;
        }
    }

    private static bool IsSoldIn(ItemId item, BiomeEnum biome)
    {
        return ConfigServer.Instance.GetInstanceUntyped((uint)item.ConfigId) switch
        {
            Biome itemBiome => itemBiome.UidAsEnum() == biome,
            BirdSpecies species => species.PreferredBiomes.Contains(biome),
            SeedType seed => ConfigServer.Instance.GetAllInstancesOfType<BirdSpecies>().Any(species =>
                species.PreferredBiomes.Contains(biome) && species.PreferredSeeds.Contains(seed.UidAsEnum())),
            _ => true
        };
    }
}
