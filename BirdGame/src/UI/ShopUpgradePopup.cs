/*
 * A popup that lists the upgrades of one category and serves as the tooltip owner for the rows
 * inside it. Initialize sets the title from the category's localized name and passes the category
 * on to the bundle. Default focus goes to the first row's main button.
 */
using BirdGameData.Core;
using WelteVik.Generated;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;
using Godot;

namespace BirdGame.UI;

public partial class ShopUpgradePopup : PopupController, ITooltipOwner
{
    private readonly CachedNode<ShopUpgradesBundle> _bundleRoot = new("ShinkContainer/PanelContainer/BundleContent/ScrollContainer/Bundle");
    private readonly CachedNode<Label> _title = new("ShinkContainer/PanelContainer/BundleContent/TitleBar/Title");
    private readonly CachedNode<SecretTooltip> _tooltip = new("Tooltip");

    private Label TitleLabel => _title.Get(this);
    private ShopUpgradesBundle BundleRoot => _bundleRoot.Get(this);
    public SecretTooltip Tooltip => _tooltip.Get(this);

    /// <summary>
    /// Does the same as calling SetTextAndPosition on Tooltip directly.
    /// </summary>
    public void RequestTooltip(Rect2Provider position, string richText)
    {
        _tooltip.Get(this).SetTextAndPosition(position, richText);
    }

    protected override void OnPopupOpened()
    {
    }

    protected override void OnPopupClosed()
    {
    }

    public override void AfterProcess(double delta)
    {
    }

    public override Control? GetDefaultFocusNode()
    {
        // Returns null when the bundle has no upgrade panel, leaving no default focus.
        return BundleRoot.FirstUpgradePanel()?.MainButton;
    }

    public void Initialize(EquipmentUpgradeCategoryEnum upgradeCategory)
    {
        TitleLabel.Text = upgradeCategory.ReadOrDefault().CategoryNameLocalized.Translated(CoreState.SerializedState.Settings.Locale);
        BundleRoot.Initialize(upgradeCategory);
    }
}
