/*
 * Builds one panel for each configured equipment upgrade that matches the given category, in
 * sorted order. It keeps the created panels so the first one can be returned later.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;
using BirdGameData.Core;

namespace BirdGame.UI;

public partial class ShopUpgradesBundle : Control
{
    private readonly CachedNode<Control> _content = new CachedNode<Control>("Content");
    private readonly CachedPackedScene<ShopUpgradePanel> _panelPrefab = new("res://Scenes/UI/ShopUpgrade.tscn");
    private List<ShopUpgradePanel> _instances = new();

    private Control Content => _content.Get(this);

    public void Initialize(EquipmentUpgradeCategoryEnum category)
    {
        Content.QueueFreeAllChildren();
        var list = ConfigServer.Instance.GetAllInstancesOfType<EquipmentUpgrade>().ToList();
        // List.Sort with no comparer uses EquipmentUpgrade's own comparison, which decides panel
        // order; the category filter runs afterwards, on the sorted list.
        list.Sort();
        foreach (var upgrade in list)
        {
            if (upgrade.Category != category)
            {
                continue;
            }

            var panel = _panelPrefab.LoadAndInstantiate();
            Content.AddChild(panel);
            panel.Initialize(upgrade);
            _instances.Add(panel);
        }
    }

    public ShopUpgradePanel FirstUpgradePanel()
    {
        // Returns null when no upgrade matched the category, since no panel was created.
        return _instances.FirstOrDefault();
    }
}
