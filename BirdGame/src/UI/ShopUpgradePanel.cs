/*
 * A shop row for one equipment upgrade. Initialize stores the upgrade, sets the title and calls
 * Refresh. Refresh also runs on every inventory change while the node is in the tree, and it
 * rebuilds the button text, the level display, the price tag and the disabled state from the
 * inventory. Pressing the button either buys or levels up the upgrade and deducts its price, or
 * toggles an owned upgrade on or off. Every frame that the row is hovered by mouse, or focused in
 * another navigation mode, it sends a description to the nearest tooltip owner.
 */
using BirdGame.Core;
using BirdGame.Cosmetic;
using BirdGameData;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using WelteVik.Generated;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;
using System.Collections.Generic;
using Godot;

namespace BirdGame.UI;

public partial class ShopUpgradePanel : Control
{
    readonly ParentCore _core = new();
    /// <summary>
    /// Resolved through GetOrNull, so a row with no tooltip owner above it shows no tooltip.
    /// </summary>
    readonly CachedAncestor<ITooltipOwner> _tooltipOwner = new();
    readonly CachedNode<Label> _title = new("Root/Name");
    readonly CachedNode<Control> _levelSection = new("Root/LevelSection");
    readonly CachedNode<Label> _levelLabel = new("Root/LevelSection/Stack/LevelNumberLabel");
    readonly CachedNode<Button> _mainButton = new("Root/MainButton");
    readonly CachedNode<CosmeticPriceTag> _priceTag = new("Root/MainButton/PriceTag");
    /// <summary>
    /// Set and cleared by the row's own mouse events. The button's hover state is checked
    /// separately in _Process.
    /// </summary>
    private bool _isHovered;

    /// <summary>
    /// Holds a default instance until Initialize replaces it, so a Refresh before then reads no
    /// null.
    /// </summary>
    private EquipmentUpgrade _upgrade = new();

    private Label TitleLabel => _title.Get(this);
    private Control LevelSection => _levelSection.Get(this);
    private Label LevelLabel => _levelLabel.Get(this);
    public Button MainButton => _mainButton.Get(this);
    private CosmeticPriceTag PriceTag => _priceTag.Get(this);
    private GameCoreState CoreState => _core.State(this);

    public override void _EnterTree()
    {
        // These subscriptions are paired one for one with the removals in _ExitTree, so a row
        // leaving the tree stops reacting to inventory changes.
        CoreState.SerializedState.SaveFile.Inventory.InventoryChanged += Refresh;
        MouseEntered += OnHover;
        MouseExited += OnUnhover;
        MainButton.Pressed += ButtonPressed;
    }

    public override void _ExitTree()
    {
        CoreState.SerializedState.SaveFile.Inventory.InventoryChanged -= Refresh;
        MouseEntered -= OnHover;
        MouseExited -= OnUnhover;
        MainButton.Pressed -= ButtonPressed;
    }

    public void Initialize(EquipmentUpgrade upgrade)
    {
        _upgrade = upgrade;
        TitleLabel.Text = upgrade.UpgradeNameLocalized.Translated(CoreState.SerializedState.Settings.Locale);

        Refresh();
    }

    private void Refresh()
    {
        // The price comes from the current level, so it is recomputed on each refresh after a
        // level-up.
        PriceTag.Setup(Price());

        Inventory inventory = CoreState.SerializedState.SaveFile.Inventory;
        if (_upgrade.CanLevelUp)
        {
            SetupRepeatable();
        }
        else
        {
            SetupSingle();
        }

        EquipmentUpgradeEnum upgradeId = _upgrade.UidAsEnum();
        PriceTag.Visible = inventory.UpgradeHasSomethingToBuy(upgradeId);
        bool isLocked = !inventory.IsUpgradeUnlocked(upgradeId);
        // Only upgrades that can level up become disabled when maxed. A single upgrade stays
        // pressable after purchase so it can be toggled.
        bool allLevelsReached = _upgrade.CanLevelUp && inventory.IsUpgradeMaxedOut(_upgrade.UidAsEnum());
        bool dependencyDisabled = inventory.IsDependencyDisabled(upgradeId);

        MainButton.Disabled = isLocked || dependencyDisabled || allLevelsReached;
        // This runs after SetupRepeatable or SetupSingle, so the locked text overrides whatever
        // text they set.
        if (isLocked)
        {
            MainButton.Text = CoreState.Translated("shop.upgrade.locked");
        }
    }

    private void ButtonPressed()
    {
        Inventory inv = CoreState.SerializedState.SaveFile.Inventory;
        Wallet wallet = CoreState.SerializedState.SaveFile.Wallet;
        int price = Price();
        EquipmentUpgradeEnum upgradeId = _upgrade.UidAsEnum();

        if (inv.UpgradeHasSomethingToBuy(upgradeId))
        {
            // Too little currency ends the press silently, with no purchase and no telemetry.
            if (!wallet.CanAfford(price))
            {
                return;
            }

            if (_upgrade.CanLevelUp)
            {
                inv.LevelUpUpgrade(upgradeId);
            }
            else
            {
                inv.BuyUpgrade(upgradeId);
            }

            // Sent after the purchase but before the deduction, so Level is the new level while
            // HeldCurrencyBeforePurchase is still the old balance. For example, a purchase at
            // level 2 reports the price for level 2 and Level 3.
            CoreState.Telemetry.Send(new TelemetryEventUpgradeBought
            {
                PurchaseInfo = new PurchaseInfo
                {
                    Price = price,
                    HeldCurrencyBeforePurchase = wallet.Currency
                },
                ConfigId = upgradeId,
                Level = inv.GetUpgradeLevel(upgradeId),
            });

            // The price was read before the purchase, so the charge is for the level that was just
            // bought.
            wallet.Currency -= price;
        }
        else
        {
            // Owned upgrades with nothing left to buy toggle instead. The telemetry carries the
            // new state before it is applied.
            var newState = !inv.IsUpgradeEnabled(upgradeId);
            CoreState.Telemetry.Send(new TelemetryEventUpgradeToggled
            {
                ConfigId = upgradeId,
                IsEnabled = newState
            });
            inv.SetUpgradeEnabledState(upgradeId, newState);
        }
    }

    private void OnHover()
    {
        _isHovered = true;
    }

    private void OnUnhover()
    {
        _isHovered = false;
    }

    public override void _Process(double delta)
    {
        // The && operators bind tighter than ||, so this is three alternatives: row hovered or
        // button hovered in mouse mode, or button focused in any other mode.
        if (_isHovered && CoreState.CurrentNavigationMode == NavigationMode.Mouse ||
            MainButton.IsHovered() && CoreState.CurrentNavigationMode == NavigationMode.Mouse ||
            MainButton.HasFocus() && CoreState.CurrentNavigationMode != NavigationMode.Mouse)
        {
            // The lambda reads the rect again on each call, so the tooltip follows the button,
            // grown by 5 pixels on every side.
            _tooltipOwner.GetOrNull(this)?.Tooltip.SetTextAndPosition(new Rect2Provider(() => MainButton.GetGlobalRect().Grow(5.0f)), Description());
        }
    }

    private string Description()
    {
        Wallet wallet = CoreState.SerializedState.SaveFile.Wallet;
        Inventory inventory = CoreState.SerializedState.SaveFile.Inventory;
        LocaleEnum locale = CoreState.SerializedState.Settings.Locale;
        int price = Price();
        TranslatedString desc = _upgrade.UpgradeDescriptionLocalized.Translated(locale);
        if (inventory.UpgradeHasSomethingToBuy(_upgrade.UidAsEnum()))
        {
            // The price line is added only while something is left to buy, and it uses the
            // wallet's price colour.
            desc += new TranslatedString($"\n[color={wallet.GetPriceColor(price)}]${price}[/color]", TranslationResult.Success);
        }

        EquipmentUpgrade? dependency = _upgrade.Dependency.Read();
        // The requirement note needs both a configured dependency and the inventory reporting it
        // as disabled.
        if (dependency != null && inventory.IsDependencyDisabled(_upgrade.UidAsEnum()))
        {
            desc += new TranslatedString(
                $"\n[color=cccccc]{CoreState.Translated("shop.upgrade.requires_noun", dependency.UpgradeNameLocalized)}[/color]",
                TranslationResult.Success);
        }

        return desc;
    }

    private int Price()
    {
        Inventory inventory = CoreState.SerializedState.SaveFile.Inventory;
        int price = _upgrade.Price.Calculate(inventory.GetUpgradeLevel(_upgrade.UidAsEnum()));
        return price;
    }

    private void SetupRepeatable()
    {
        LevelSection.Visible = true;
        MainButton.Visible = true;
        Inventory inventory = CoreState.SerializedState.SaveFile.Inventory;
        int currentLevel = inventory.GetUpgradeLevel(_upgrade.UidAsEnum());
        // A maxed upgrade shows the maxed text in place of its level number.
        if (inventory.IsUpgradeMaxedOut(_upgrade.UidAsEnum()))
        {
            LevelLabel.Text = CoreState.Translated("shop.upgrade.maxed_out");
        }
        else
        {
            LevelLabel.Text = currentLevel.ToString();
        }

        TranslatedString text = CoreState.Translated("shop.upgrade");
        if (!inventory.IsUpgradeUnlocked(_upgrade.UidAsEnum()))
        {
            text = CoreState.Translated("shop.upgrade.locked");
        }
        MainButton.Text = text;
    }

    private void SetupSingle()
    {
        LevelSection.Visible = false;
        MainButton.Visible = true;
        Inventory inventory = CoreState.SerializedState.SaveFile.Inventory;
        TranslatedString text = CoreState.Translated("shop.upgrade.buy");
        // Buy is shown until the upgrade is owned. After that the text shows whether it is
        // enabled.
        if (inventory.HasUpgrade(_upgrade.UidAsEnum()))
        {
            if (inventory.IsUpgradeEnabled(_upgrade.UidAsEnum()))
            {
                text = CoreState.Translated("shop.upgrade.active");
            }
            else
            {
                text = CoreState.Translated("shop.upgrade.disabled");
            }
        }
        MainButton.Text = text;
    }
}
