/*
 * Shows a cosmetic's price and turns it dark red while the wallet holds less than that price. The
 * color is rechecked whenever the currency changes.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Cosmetic;

public partial class CosmeticPriceTag : Control
{
	private readonly CachedNode<Label> _label = new("Container/Bottom/VBoxContainer/PriceArea/Label");

	private readonly ParentCore _parentCore = new();

	private Color _defaultFontColor;
	private int _price;

	private GameCoreState CoreState => _parentCore.State(this);

	public void Setup(int price)
	{
		_price = price;
		_label.Get(this).Text = "$" + GameConstants.FormatNumber(price);
		UpdateColor();
	}

	public override void _EnterTree()
	{
		// The theme color is captured before any override is added, so it can be restored once the
		// item becomes affordable.
		_defaultFontColor = _label.Get(this).GetThemeColor("font_color");
		CoreState.SerializedState.SaveFile.Wallet.CurrencyChanged += UpdateColor;
		UpdateColor();
	}

	public override void _ExitTree()
	{
		CoreState.SerializedState.SaveFile.Wallet.CurrencyChanged -= UpdateColor;
	}

	private void UpdateColor()
	{
		// If currency exactly equals the price, the item counts as affordable and keeps the
		// default color.
		if (CoreState.SerializedState.SaveFile.Wallet.Currency < _price)
		{
			_label.Get(this).AddThemeColorOverride("font_color", Colors.DarkRed);
		}
		else
		{
			_label.Get(this).AddThemeColorOverride("font_color", _defaultFontColor);
		}
	}
}
