/*
 * Runs a purchase confirmation popup. Setup fills the title, the price label and a disabled
 * preview button built from a button scene and config, and stores the purchase callback only when
 * the wallet can afford the price. The cancel and buy buttons are hooked up when the popup opens,
 * and both close it; confirm first runs the stored callback.
 */
using System;
using BirdGame.Cosmetic;

namespace BirdGame.UI;

using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;

public partial class BuyModal : PopupController
{
    private readonly CachedNode<Button> _cancelButton = new(
        //Path
        "Aspect/ModalContent/ModalContentStack/HBoxContainer/CancelButton"
        );

    private readonly CachedNode<Button> _confirmButton = new(
        //Path
        "Aspect/ModalContent/ModalContentStack/HBoxContainer/BuyButton"
        );

    private readonly CachedNode<Control> _purchasedThingSpawnRoot = new(
        //Path
        "Aspect/ModalContent/ModalContentStack/CosmeticButtonRoot"
        );

    private readonly CachedNode<Label> _textLabel = new(
        //Path
        "Aspect/ModalContent/ModalContentStack/PriceText"
        );

    private readonly CachedNode<Label> _title = new(
        //Path
        "Aspect/ModalContent/ModalContentStack/Title"
        );

    /// <summary>
    /// Callback run on confirm. Setup sets it only when the price is affordable, and it is
    /// null-checked before being invoked.
    /// </summary>
    private Action _pendingConfirmAction;

    private Control SpawnRoot => _purchasedThingSpawnRoot.Get(this);

    protected override void OnPopupOpened()
    {
        _cancelButton.Get(this).Pressed += OnCancel;
        _confirmButton.Get(this).Pressed += OnConfirm;
    }

    protected override void OnPopupClosed()
    {
    }

    public override void AfterProcess(double delta)
    {
    }

    private void OnConfirm()
    {
        _pendingConfirmAction?.Invoke();
        ClosePopup();
    }

    private void OnCancel()
    {
        ClosePopup();
    }

    public void Setup<TButton, TConfig>(CachedPackedScene<TButton> template,
        TConfig resource,
        int price,
        Action action) where TButton : Button, ICosmeticButton<TConfig> where TConfig : Config
    {
        Visible = true;
        // Queues earlier previews for freeing so that only the item from this call is shown under
        // the spawn root.
        SpawnRoot.QueueFreeAllChildren();
        _title.Get(this).Text = CoreState.Translated("cosmetics.buy_confirmation");
        
        // Apparel gets a title that includes its name in the player's locale. Other configs keep
        // the generic title set above.
        if (resource is CosmeticApparel apparel)
        {
            TranslatedString localizedName = apparel.PlayerFacingNameLocalized.Translated(CoreState.SerializedState.Settings.Locale);
            _title.Get(this).Text = CoreState.Translated("cosmetics.buy_confirmation_with_name", localizedName);
        }
        
        // A price of 50 shows as "$50".
        _textLabel.Get(this).Text = $"${price}";

        TButton spawned = template.LoadAndInstantiate();
        spawned.SetConfig(resource);
        // The preview only displays the item, so it is disabled. SetDeferred applies this at idle
        // time rather than immediately.
        spawned.SetDeferred(BaseButton.PropertyName.Disabled, true);
        SpawnRoot.AddChild(spawned);

        bool hasEnoughMoney = CoreState.SerializedState.SaveFile.Wallet.CanAfford(price);
        // When the wallet cannot afford the price, the buy button is disabled and this call stores
        // no callback.
        _confirmButton.Get(this).Disabled = !hasEnoughMoney;

        if (hasEnoughMoney) _pendingConfirmAction = action;
        
    }

    public override Control GetDefaultFocusNode() => _confirmButton.Get(this);
}
