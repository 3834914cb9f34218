/*
 * Holds a currency amount and raises CurrencyChanged on every assignment, even when the value does
 * not change. CanAfford allows spending down to exactly zero. GetPriceColor uses it to return
 * yellow HTML color text for affordable prices and orange otherwise.
 */
using Godot;
using Newtonsoft.Json;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

public class Wallet
{
    private int _underlyingCurrency;
    [JsonProperty("currency")]
    public int Currency
    {
        get => _underlyingCurrency;
        set
        {
            _underlyingCurrency = value;
            CurrencyChanged?.Invoke();
        }
    }
    
    public event System.Action CurrencyChanged;
    
    public bool CanAfford(int price)
    {
        return Currency >= price;
    }

    public void DebugClear()
    {
        LocalClient.Print("Currency set to 0");
        Currency = 0;
    }
    
    public string GetPriceColor(int price)
    {
        return CanAfford(price) ? Colors.Yellow.ToHtml() : Colors.Orange.ToHtml();
    }
}
