/*
 * Fills a shop section with a title and one upgrade bundle per given category. Each bundle is
 * instantiated from a packed scene, added under the scroll content node, then initialized with its
 * category.
 */
using Godot;
using System.Collections.Generic;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class ShopUpgradeSection : Control
{
    private readonly CachedNode<Control> _content = new CachedNode<Control>("ScrollContainer/Content");
    private readonly CachedNode<Label> _titleLabel = new CachedNode<Label>("Title");
    private readonly CachedPackedScene<ShopUpgradesBundle> _upgradesBundlePrefab = new("res://Scenes/UI/ShopUpgradesBundle.tscn");

    private Control Content => _content.Get(this);

    public void Initialize(string sectionTitle, IEnumerable<EquipmentUpgradeCategoryEnum> categories)
    {
        _titleLabel.Get(this).Text = sectionTitle;
        
        // Content is emptied first, so calling Initialize again replaces the bundles rather than
        // appending to them.
        Content.QueueFreeAllChildren();
        foreach (var category in categories)
        {
            var upgradesBundle = _upgradesBundlePrefab.LoadAndInstantiate();
            Content.AddChild(upgradesBundle);
            upgradesBundle.Initialize(category);
        }
    }
}
