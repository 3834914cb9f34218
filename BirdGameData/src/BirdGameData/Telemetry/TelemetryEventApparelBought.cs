/*
 * Telemetry event apparel_bought naming the bought config and its purchase details, and exposing
 * that config for cosmetic usage stats.
 */
namespace BirdGameData.Telemetry;

using System.Collections.Generic;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("apparel_bought")]
public class TelemetryEventApparelBought : TelemetryEvent, ITelemetryEventInvolvingCosmetic
{
	[JsonProperty("config_id")]
	public AnyConfigEnum ConfigId { get; set; }

	/// <summary>
	/// Yields exactly one element, the bought config id.
	/// </summary>
	public IEnumerable<AnyConfigEnum> GetInvolvedCosmetics()
	{
		yield return ConfigId;
	}

	[JsonProperty("purchase_info")]
	public PurchaseInfo PurchaseInfo = new PurchaseInfo();
}
