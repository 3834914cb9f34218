namespace BirdGameData.Telemetry
{
	using Newtonsoft.Json;

	/// <summary>
	/// Extra data to add when the event involves purchasing something
	/// </summary>
	public class PurchaseInfo
	{
		/// <summary>
		/// How much the purchase cost
		/// </summary>
		[JsonProperty("purchase_price")]
		public int Price { get; set; }

		/// <summary>
		/// How much money the player had before the purchase
		/// </summary>
		[JsonProperty("held_currency_before_purchase")]
		public int HeldCurrencyBeforePurchase { get; set; }
	}
}
