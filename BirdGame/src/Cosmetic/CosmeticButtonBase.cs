/*
 * Base class for a Godot button that shows one cosmetic item. When pressed, it opens the Steam
 * store for a missing DLC, buys the item from the save's wallet and then equips it, or just equips
 * it. Subclasses supply the item's config, the equipped check and a post-refresh hook. While the
 * button is in the tree, changes to the save's cosmetics, Steam DLC installs and core DLC changes
 * all rerun UpdateDisplay. Each frame, a focused (or, in touch mode, hovered) button rebuilds the
 * text of the shared tooltip given through SetTooltip.
 */
using BirdGame.Core;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using Godot;
using GodotSteam;
using WelteVikGodot.Core;
using WelteVik.Generated;
using WelteVikGodot.Providers;

namespace BirdGame.Cosmetic;

public abstract partial class CosmeticButtonBase : Button
{
	/// <summary>
	/// CoreState is resolved through this helper with this node on every read, not stored in a
	/// field.
	/// </summary>
	private readonly ParentCore _core = new();
	private readonly CachedNode<Control> _dlcScrim = new("DlcScrim");
	private readonly CachedPackedScene<CosmeticPriceTag> _priceTagPrefab = new("res://Scenes/UI/CosmeticPriceTag.tscn");

	protected CosmeticTab Tab { get; private set; }
	private CosmeticCatalogueEnum _pack;

	private CosmeticPriceTag _priceTagInstance;
	private SecretTooltip _tooltip;

	protected GameCoreState CoreState => _core.State(this);

	public sealed override void _EnterTree()
	{
		// Only buyable items that are not yet bought get a price tag. Bought and non-buyable items
		// get none, so _priceTagInstance stays null.
		if (GetCosmeticConfig() is IBuyableCosmetic buyable && !buyable.HasBeenBought(CoreState.SerializedState.SaveFile))
		{
			_priceTagInstance = _priceTagPrefab.LoadAndInstantiate();
			AddChild(_priceTagInstance);
			_priceTagInstance.Setup(buyable.Price);
		}

		// These three subscriptions must match the removals in _ExitTree, or a button that has
		// left the tree would keep handling events.
		CoreState.SerializedState.SaveFile.Cosmetics.ValueChanged += OnValueChanged;
		Steam.DlcInstalled += OnDlcInstalled;
		CoreState.DlcChanged += OnDlcChanged;
	}

	public sealed override void _ExitTree()
	{
		CoreState.SerializedState.SaveFile.Cosmetics.ValueChanged -= OnValueChanged;
		Steam.DlcInstalled -= OnDlcInstalled;
		CoreState.DlcChanged -= OnDlcChanged;
	}

	/// <summary>
	/// _Ready runs after _EnterTree. The first refresh therefore reads whatever pack SetOwnerPack
	/// stored before this point; a later call is not shown until one of the events fires.
	/// </summary>
	public sealed override void _Ready() => UpdateDisplay();

	private void OnDlcInstalled(uint appId)
	{
		UpdateDisplay();
	}

	private void OnValueChanged(CosmeticsStructure previous, CosmeticsStructure current)
	{
		UpdateDisplay();
	}

	private void OnDlcChanged(DlcEnum dlc, bool isAvailable)
	{
		UpdateDisplay();
	}

	private void UpdateDisplay()
	{
		// An equipped item's button is disabled, so pressing it cannot re-equip the same item.
		Disabled = IsCurrentlyEquipped();
		_dlcScrim.Get(this).Visible = IsMissingRequiredDlc();
		AfterUpdateDisplay();
	}

	private bool IsMissingRequiredDlc()
	{
		// True only when the pack names a DLC and Steam reports that it is not owned.
		return RequiredDlc() != DlcEnum.None;
	}


	private DlcEnum RequiredDlc()
	{
		// Returns the DLC that is still missing, or None. For example, a pack needing an owned DLC
		// returns None, and one needing an unowned DLC returns that DLC.
		var requiredDlc = _pack.ReadOrDefault().RequiredDlc;

		if (requiredDlc is DlcEnum.None)
		{
			return DlcEnum.None;
		}

		bool hasDlc = SteamWrapper.Instance.HasDlc(requiredDlc.ReadOrDefault().AppId);

		return hasDlc
			? DlcEnum.None
			: requiredDlc;
	}

	public void SetTooltip(SecretTooltip tooltip)
	{
		_tooltip = tooltip;
	}

	public void SetOwnerPack(CosmeticCatalogueEnum pack)
	{
		_pack = pack;
	}

	public void DisplayTooltip(Rect2Provider position, string text)
	{
		// Blank text hides the tooltip. With no tooltip set, every call here does nothing.
		if (string.IsNullOrWhiteSpace(text))
		{
			_tooltip?.SetVisible(false);
			return;
		}

		_tooltip?.SetVisible(true);
		_tooltip?.SetTextAndPosition(position, text);
	}

	public override void _Pressed()
	{
		ICosmeticConfig config = GetCosmeticConfig();

		// The DLC check comes first: a missing DLC only opens the store overlay and neither buys
		// nor equips.
		if (IsMissingRequiredDlc())
		{
			Steam.ActivateGameOverlayToStore(RequiredDlc().ReadOrDefault().AppId);
			return;
		}

		if (config is IBuyableCosmetic buyable && !buyable.HasBeenBought(CoreState.SerializedState.SaveFile))
		{
			// If the wallet cannot cover the price, nothing is bought or equipped.
			bool bought = AttemptBuy(buyable);
			if (bought)
			{
				EquipCosmetic(config);
			}
		}
		else
		{
			EquipCosmetic(config);
		}
	}

	private bool AttemptBuy(IBuyableCosmetic buyable)
	{
		if (!CoreState.SerializedState.SaveFile.Wallet.CanAfford(buyable.Price))
		{
			return false;
		}

		// Telemetry is sent before BuyItem, so HeldCurrencyBeforePurchase records the balance from
		// before the purchase.
		CoreState.Telemetry.Send(new TelemetryEventApparelBought()
		{
			ConfigId = buyable.GetBuyableUid(),
			PurchaseInfo = new PurchaseInfo()
			{
				Price = buyable.Price,
				HeldCurrencyBeforePurchase = CoreState.SerializedState.SaveFile.Wallet.Currency,
			}
		});

		// The item is now bought, so its price tag is removed; the tag is null if none was made.
		_priceTagInstance?.QueueFree();
		CoreState.SerializedState.SaveFile.BuyItem(buyable);
		return true;
	}

	public void SetOwnerTab(CosmeticTab tab)
	{
		Tab = tab;
	}

	public abstract bool IsCurrentlyEquipped();
	public abstract ICosmeticConfig GetCosmeticConfig();

	private void EquipCosmetic(ICosmeticConfig config)
	{
		if (config is CosmeticMouth mouth)
		{
			SetMouth(mouth.UidAsEnum());
		}

		if (config is CosmeticEye eye)
		{
			// An eye goes to the side given by Tab; on any other tab, an eye config equips
			// nothing.
			if (Tab is CosmeticTab.LeftEye)
			{
				SetEye(LeftOrRight.Left, eye.UidAsEnum());
			}
			if (Tab is CosmeticTab.RightEye)
			{
				SetEye(LeftOrRight.Right, eye.UidAsEnum());
			}
		}

		if (config is CosmeticApparel apparel)
		{
			CosmeticApparelEnum apparelUid = apparel.UidAsEnum();
			// The Back slot writes the Camera field. A slot not listed here equips nothing.
			switch (apparel.Slot)
			{
				case ApparelSlot.Hat:
					SetHat(apparelUid);
					break;
				case ApparelSlot.Shirt:
					SetShirt(apparelUid);
					break;
				case ApparelSlot.Accessory:
					SetAccessory(apparelUid);
					break;
				case ApparelSlot.Back:
					SetCamera(apparelUid);
					break;
				case ApparelSlot.Binoculars:
					SetBinoculars(apparelUid);
					break;
			}
		}
	}

	public sealed override void _Process(double delta)
	{
		if (IsFocusedOrHovered())
		{
			// The text is rebuilt every frame while focused, so equip, buy and price-colour states
			// stay current.
			DisplayTooltip(new Rect2Provider(GetGlobalRect()), CreateTooltipMessage());
		}

		// _Process is sealed, so subclasses do their per-frame work in _Process2.
		_Process2(delta);
	}

	private string CreateTooltipMessage()
	{
		SaveFile save = CoreState.SerializedState.SaveFile;
		ICosmeticConfig cfg = GetCosmeticConfig();

		// With no localized name, the empty result makes DisplayTooltip hide the tooltip.
		if (cfg.GetNameLocalizedString() is not { } name)
		{
			return string.Empty;
		}

		TranslatedString cosmeticName = CoreState.Translated(name);
		DlcEnum requiredDlc = RequiredDlc();

		// DLC text takes priority over the buy and equip text whenever info comes back for the
		// result of RequiredDlc.
		if (SteamWrapper.Instance.GetDlcInfo(requiredDlc) is { } dlc)
		{
			string dlcName = dlc.Name ?? "<unknown dlc>";

			return $"{cosmeticName}\n[color=cccccc]{CoreState.Translated("cosmetics.requires_noun", dlcName)}[/color]\n[color=yellow]{CoreState.Translated("dlc.steam.buythrough")}[/color]";
		}

		if (cfg is IBuyableCosmetic buyableCosmetic)
		{
			if (buyableCosmetic.HasBeenBought(save))
			{
				if (IsCurrentlyEquipped())
				{
					return cosmeticName;
				}
				else
				{
					return CoreState.Translated("shop.equip_noun", cosmeticName);
				}
			}
			else
			{
				Wallet wallet = save.Wallet;
				int price = buyableCosmetic.Price;

				// The wallet picks the colour for this price inside the buy text.
				return CoreState.Translated("shop.buy_noun", $"{cosmeticName}\n[color={wallet.GetPriceColor(price)}]${price}[/color]");
			}
		}

		return CoreState.Translated("shop.equip_noun", cosmeticName);
	}

	public virtual void _Process2(double delta)
	{

	}

	public bool IsFocusedOrHovered()
	{
		// Touch mode has no focus navigation, so hover stands in for it.
		if (CoreState.CurrentNavigationMode is WelteVikGodot.Core.NavigationMode.Touch)
		{
			return IsHovered();
		}

		return HasFocus();
	}

	protected abstract void AfterUpdateDisplay();

	private void SetMouth(CosmeticMouthEnum index)
	{
		// Each setter changes one field of the save's cosmetics and then flags the save as
		// changed.
		CoreState.SerializedState.SaveFile.Cosmetics.SetValue(a => a.Mouth = index);
		CoreState.SerializedState.SaveFileDirty = true;
	}

	private void SetShirt(CosmeticApparelEnum index)
	{
		CoreState.SerializedState.SaveFile.Cosmetics.SetValue(a => a.Shirt = index);
		CoreState.SerializedState.SaveFileDirty = true;
	}

	private void SetHat(CosmeticApparelEnum index)
	{
		CoreState.SerializedState.SaveFile.Cosmetics.SetValue(a => a.Hat = index);
		CoreState.SerializedState.SaveFileDirty = true;
	}

	private void SetCamera(CosmeticApparelEnum index)
	{
		CoreState.SerializedState.SaveFile.Cosmetics.SetValue(a => a.Camera = index);
		CoreState.SerializedState.SaveFileDirty = true;
	}

	private void SetBinoculars(CosmeticApparelEnum index)
	{
		CoreState.SerializedState.SaveFile.Cosmetics.SetValue(a => a.Binoculars = index);
		CoreState.SerializedState.SaveFileDirty = true;
	}

	private void SetAccessory(CosmeticApparelEnum index)
	{
		CoreState.SerializedState.SaveFile.Cosmetics.SetValue(a => a.Accessory = index);
		CoreState.SerializedState.SaveFileDirty = true;
	}

	private void SetEye(LeftOrRight leftOrRight, CosmeticEyeEnum eye)
	{
		// Left writes LeftEye; any other value writes RightEye.
		CoreState.SerializedState.SaveFile.Cosmetics.SetValue(a =>
		{
			if (leftOrRight is LeftOrRight.Left)
			{
				a.LeftEye = eye;
			}
			else
			{
				a.RightEye = eye;
			}
		});
		CoreState.SerializedState.SaveFileDirty = true;
	}
}
