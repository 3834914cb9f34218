/*
 * Telemetry event item_bought recording an item id, quantity and purchase details, and exposing
 * the item for item usage stats.
 */
namespace BirdGameData.Telemetry;

using System.Collections.Generic;
using Newtonsoft.Json;
using BirdGameData.Serialization;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("item_bought")]
public class TelemetryEventItemBought : TelemetryEvent, ITelemetryEventInvolvingItem
{
	[JsonProperty("item_id")]
	public ItemId ItemId { get; set; }

	[JsonProperty("quantity")]
	public int Quantity { get; set; }

	/// <summary>
	/// Yields only the item id once; the quantity has no effect on the sequence.
	/// </summary>
	public IEnumerable<ItemId> GetInvolvedItems()
	{
		yield return ItemId;
	}

	[JsonProperty("purchase_info")]
	public PurchaseInfo PurchaseInfo = new PurchaseInfo();
}
