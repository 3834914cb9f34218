/*
 * Shows one item as a shop or settings button: it lets the player buy, equip or restock the item
 * and opens the upgrade popup for it. Initialize stores the item context and draws it once.
 * Refresh runs again whenever the inventory or wallet events that _EnterTree subscribes to fire.
 * Each purchase goes through BuyItemIfCanAfford, which adds to a running count and spend. When the
 * node leaves the tree, those totals are sent as a single telemetry event. _Process updates the
 * ancestor's shared tooltip each frame for whichever button is hovered or focused.
 */
using BirdGame.Core;
using BirdGame.Items;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using BirdGame.Cosmetic;
using BirdGame.UI;
using Godot;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;
using BirdGameData.Core;

namespace BirdGame.UI
{
    public partial class ShopButton : Control
    {
        #region State

        /// <summary>
        /// Total currency deducted by purchases on this button since it entered the tree; sent as
        /// the Price of the combined telemetry event.
        /// </summary>
        private int _amountSpent;

        /// <summary>
        /// The currency we started with when we entered this page.
        /// Used to sum telemetry events together so we aren't spamming an event every
        /// time a player buys a bird food.
        /// </summary>
        private int _currencyAtStart;

        // Context
        /// <summary>
        /// Whether this button represents a shop item or a settings item.
        /// </summary>
        private bool _isShop;
        /// <summary>
        /// Null when the item has no client-side data; Initialize then leaves both the thumbnail
        /// and the decorator texture hidden.
        /// </summary>
        private ClientItem? _clientItem;
        private ItemId _itemId;
        /// <summary>
        /// Looked up once in Initialize using the locale set at that moment, so a later locale
        /// change does not update the name shown here.
        /// </summary>
        private PriceAndName _priceAndName;
        /// <summary>
        /// Number of purchases made since entering the tree; zero means _ExitTree sends no
        /// telemetry.
        /// </summary>
        private int _quantityBought;

        #endregion

        /// <summary>
        /// Node paths below are relative to this control, so the scene must contain each of them;
        /// the popup scenes are referenced by resource path.
        /// </summary>
        private readonly ParentCore _core = new();
        private readonly CachedNode<Control> _equippedSlotIndicator = new("MainButton/EquippedSlotIndicator");
        private readonly CachedPackedScene<HotbarEquipPopup> _equipPopup = new("res://Scenes/UI/EquipPopup.tscn");
        private readonly CachedNode<TextureRect> _extraTexture = new("MainButton/Content/ExtraDecoratorTexture");
        private readonly CachedNode<Button> _mainButton = new("MainButton");
        private readonly CachedNode<CosmeticPriceTag> _priceTag = new("MainButton/PriceTagContainer/CosmeticPriceTag");
        private readonly CachedNode<Label> _quantityLabel = new("MainButton/Content/Stack/QuantityLabel");
        private readonly CachedNode<Button> _secondaryButton = new("SideGroup/SecondaryButton");
        private readonly CachedNode<Control> _sideGroup = new("SideGroup");
        private readonly CachedPackedScene<ShopUpgradePopup> _shopUpgradePopup = new("res://Scenes/UI/UpgradePopup.tscn");
        private readonly CachedNode<TextureRect> _thumbnailTextureRect = new("MainButton/Content/ThumbnailTexture");
        /// <summary>
        /// Nearest ancestor implementing ITooltipOwner; it can be absent, which is why _Process
        /// checks for null before using it.
        /// </summary>
        private readonly CachedAncestor<ITooltipOwner> _tooltipOwner = new();
        private readonly CachedNode<TextureRect> _upgradeIcon = new("SideGroup/SecondaryButton/UpgradeIcon");

        private TextureRect ThumbnailTextureRect => _thumbnailTextureRect.Get(this);
        private TextureRect ExtraTextureRect => _extraTexture.Get(this);
        private TextureRect UpgradeIcon => _upgradeIcon.Get(this);
        private CosmeticPriceTag PriceTag => _priceTag.Get(this);
        private Label QuantityLabel => _quantityLabel.Get(this);
        private GameCoreState CoreState => _core.State(this);
        public Button MainButton => _mainButton.Get(this);
        private Button SecondaryButton => _secondaryButton.Get(this);
        private Control SideGroup => _sideGroup.Get(this);

        /// <summary>
        /// Subscribing here and unsubscribing in _ExitTree keeps each handler pair balanced, so a
        /// button removed from the tree stops reacting to wallet and inventory changes. The
        /// starting currency is captured again on every entry.
        /// </summary>
        public override void _EnterTree()
        {
            CoreState.SerializedState.SaveFile.Inventory.InventoryChanged += Refresh;
            CoreState.SerializedState.SaveFile.Wallet.CurrencyChanged += Refresh;

            MainButton.Pressed += MainButtonPressed;
            SecondaryButton.Pressed += SecondaryButtonPressed;
            _currencyAtStart = CoreState.SerializedState.SaveFile.Wallet.Currency;
        }

        public override void _ExitTree()
        {
            CoreState.SerializedState.SaveFile.Inventory.InventoryChanged -= Refresh;
            CoreState.SerializedState.SaveFile.Wallet.CurrencyChanged -= Refresh;

            MainButton.Pressed -= MainButtonPressed;
            SecondaryButton.Pressed -= SecondaryButtonPressed;

            // Example: starting with 100 and buying a consumable three times at 20 each gives
            // Quantity 3, Price 60 and HeldCurrencyBeforePurchase 100.
            if (_quantityBought > 0)
            {
                CoreState.Telemetry.Send(new TelemetryEventItemBought
                {
                    ItemId = _itemId,
                    PurchaseInfo = new PurchaseInfo
                    {
                        Price = _amountSpent,
                        HeldCurrencyBeforePurchase = _currencyAtStart
                    },
                    Quantity = _quantityBought
                });
            }
        }

        public void Initialize(ItemId itemId, bool isShop)
        {
            _isShop = isShop;
            _itemId = itemId;
            // Stays null for items without client data, which the early return below relies on.
            _clientItem = _itemId.ClientItem();

            _priceAndName = GameConstants.GetPriceAndName(_itemId, CoreState.SerializedState.Settings.Locale);
            // Refresh only needs the item id, the price and the shop flag, so it runs before any
            // texture work.
            Refresh();

            // The thumbnail stays hidden until the asynchronous callback below supplies an image.
            ThumbnailTextureRect.Visible = false;
            ExtraTextureRect.Visible = false;

            if (_clientItem == null)
            {
                return;
            }

            var extraDecoratorTexture = _clientItem.SecondaryButtonTexture();
            if (extraDecoratorTexture != null)
            {
                ExtraTextureRect.Texture = extraDecoratorTexture;
                ExtraTextureRect.Visible = true;
            }

            _clientItem.Thumbnail(CoreState.ThumbnailGenerator,
                image =>
                {
                    // The callback can arrive after this node has been freed, so the node is
                    // checked before it is touched.
                    if (this.IsValid())
                    {
                        ThumbnailTextureRect.Texture = ImageTexture.CreateFromImage(image);
                        ThumbnailTextureRect.Visible = true;
                    }
                });
        }

        /// <summary>
        /// Updates the display to match the current state.
        /// </summary>
        private void Refresh()
        {
            var hasItem = false;

            var inventory = CoreState.SerializedState.SaveFile.Inventory;
            var wallet = CoreState.SerializedState.SaveFile.Wallet;

            // For consumables, the main button uses existing stock, so it is disabled at zero
            // quantity; the "+" button buys one more and is disabled when unaffordable.
            if (_itemId.IsConsumable())
            {
                SideGroup.Visible = true;

                SecondaryButton.Text = "+";
                QuantityLabel.Visible = true;

                var quantity = inventory.GetConsumableQuantity(_itemId);

                QuantityLabel.Text = quantity.ToString();

                MainButton.Disabled = quantity == 0;
                SecondaryButton.Disabled = !wallet.CanAfford(_priceAndName.Price);
            }
            else
            {
                // For other items, the side group appears only for upgradable items, and the main
                // button stays enabled if the item is owned (to equip it) or affordable (to buy
                // it).
                SideGroup.Visible = _itemId.CanBeUpgraded();

                SecondaryButton.Text = string.Empty;
                SecondaryButton.CustomMinimumSize = new Vector2(150.0f, 0.0f);
                UpgradeIcon.Visible = true;
                QuantityLabel.Visible = false;

                if (inventory.HasItem(_itemId))
                {
                    hasItem = true;
                }

                MainButton.Disabled = !hasItem && !wallet.CanAfford(_priceAndName.Price);
            }

            if (inventory.IsOnHotbar(_itemId))
            {
                ShowEquipped();
            }
            else
            {
                ShowNotEquipped();
            }

            // The price tag is hidden for free items and for owned non-consumables; hasItem is
            // never set for consumables, so their tag keeps showing.
            if (_priceAndName.Price <= 0 || hasItem)
            {
                PriceTag.Visible = false;
            }
            else
            {
                PriceTag.Setup(_priceAndName.Price);
            }

            // Settings mode overrides the shop layout: no side group, no price tag, and the main
            // button always enabled.
            if (!_isShop)
            {
                SideGroup.Visible = false;
                MainButton.Disabled = false;
                PriceTag.Visible = false;
            }
        }

        /// <summary>
        /// Owned items go straight to equipping. An unowned consumable does nothing here, because
        /// it can only be bought through the "+" button. An unowned non-consumable is equipped only
        /// if the purchase succeeds.
        /// </summary>
        private void MainButtonPressed()
        {
            if (CoreState.SerializedState.SaveFile.Inventory.HasItem(_itemId))
            {
                EquipItem();
            }
            else
            {
                if (!_itemId.IsConsumable() && BuyItemIfCanAfford())
                {
                    EquipItem();
                }
            }
        }

        /// <summary>
        /// Affordability is checked before anything changes. The telemetry totals are updated
        /// before the wallet and inventory are modified. Returns false without side effects when
        /// the player cannot pay.
        /// </summary>
        private bool BuyItemIfCanAfford()
        {
            var inventory = CoreState.SerializedState.SaveFile.Inventory;
            var wallet = CoreState.SerializedState.SaveFile.Wallet;

            var price = _priceAndName.Price;
            if (wallet.CanAfford(price))
            {
                _quantityBought++;
                _amountSpent += price;

                wallet.Currency -= price;
                inventory.GrantItem(_itemId);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The two checks are independent: a consumable buys one unit, and an upgradable item opens
        /// the upgrade popup anchored to the secondary button.
        /// </summary>
        private void SecondaryButtonPressed()
        {
            if (_itemId.IsConsumable())
            {
                BuyItemIfCanAfford();
            }

            if (_itemId.CanBeUpgraded())
            {
                CoreState.PopupManager.OpenPopup(_shopUpgradePopup, this, SecondaryButton)
                    .Initialize(_itemId.UpgradeCategory());
            }
        }

        private void EquipItem()
        {
            // Refresh first so the button reflects a purchase that just happened; the item is then
            // removed from the hotbar if it was on it, and the equip popup opens for it anchored
            // to the main button.
            Refresh();

            CoreState.SerializedState.SaveFile.Inventory.RemoveItemIfEquipped(_itemId);
            CoreState.PopupManager.OpenPopup(_equipPopup, this, MainButton)
                .Initialize(_itemId);
        }

        /// <summary>
        /// Runs every frame. The rect providers return a default rect once this node is invalid,
        /// because the tooltip may still call them after the button is gone.
        /// </summary>
        public override void _Process(double delta)
        {
            var tooltip = _tooltipOwner.GetOrNull(this);
            if (ButtonHasFocusOrIsHovered(MainButton) && tooltip != null)
            {
                tooltip.Tooltip.SetTextAndPosition(
                    new Rect2Provider(() => this.IsValid() ? MainButton.GetGlobalRect() : default),
                    MainButtonTooltipText());
            }

            if (ButtonHasFocusOrIsHovered(SecondaryButton))
            {
                var rectProvider = new Rect2Provider(() => this.IsValid() ? SecondaryButton.GetGlobalRect() : default);
                // Consumables show the buy-one text on the secondary button; every other item
                // shows the upgrade text there.
                if (_itemId.IsConsumable())
                {
                    if (tooltip != null)
                    {
                        tooltip.Tooltip.SetTextAndPosition(rectProvider, IncrementButtonTooltipText());
                    }
                }
                else
                {
                    if (tooltip != null)
                    {
                        tooltip.Tooltip.SetTextAndPosition(rectProvider, UpgradeButtonTooltipText());
                    }
                }
            }
        }

        private bool ButtonHasFocusOrIsHovered(Button button)
        {
            // In Unfocused navigation mode hovering counts; in any other mode only keyboard or
            // controller focus counts.
            if (CoreState.CurrentNavigationMode == NavigationMode.Unfocused)
            {
                return button.IsHovered();
            }

            return button.HasFocus();
        }

        /// <summary>
        /// Owned items get the equip text, and unowned consumables get their name plus a grey hint.
        /// Any other item gets the buy text with its price coloured by the wallet; for example, a
        /// price of 30 yields the name, a newline and "$30" inside a colour tag.
        /// </summary>
        private string MainButtonTooltipText()
        {
            var inventory = CoreState.SerializedState.SaveFile.Inventory;
            var wallet = CoreState.SerializedState.SaveFile.Wallet;

            var name = _priceAndName.ItemName;
            if (inventory.HasItem(_itemId))
            {
                return CoreState.Translated("shop.equip_noun", name);
            }

            if (_itemId.IsConsumable())
            {
                // The colour tags are markup for the tooltip, and the hint text is translated
                // separately from the name.
                return $"{name}\n[color=cccccc]{CoreState.Translated("shop.error.buy_quantity")}[/color]";
            }

            return CoreState.Translated("shop.buy_noun", $"{name}\n[color={wallet.GetPriceColor(_priceAndName.Price)}]${_priceAndName.Price}[/color]");
        }

        private string UpgradeButtonTooltipText()
        {
            return CoreState.Translated("shop.upgrade_noun", _priceAndName.ItemName);
        }

        /// <summary>
        /// Same format as the main button's buy text, with " x1" after the name because each press
        /// buys exactly one unit.
        /// </summary>
        private string IncrementButtonTooltipText()
        {
            var wallet = CoreState.SerializedState.SaveFile.Wallet;

            var name = _priceAndName.ItemName;
            return CoreState.Translated("shop.buy_noun",
                $"{name} x1\n[color={wallet.GetPriceColor(_priceAndName.Price)}]${_priceAndName.Price}[/color]");
        }

        private void ShowEquipped()
        {
            // The equipped indicator is toggled by Refresh according to whether the item is on the
            // hotbar.
            _equippedSlotIndicator.Get(this).Visible = true;
        }

        private void ShowNotEquipped()
        {
            _equippedSlotIndicator.Get(this).Visible = false;
        }
    }
}
