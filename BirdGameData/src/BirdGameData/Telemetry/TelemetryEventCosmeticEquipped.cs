/*
 * Telemetry event cosmetic_equipped storing the config id as a ulong and reporting it as a
 * cosmetic enum for usage stats.
 */
namespace BirdGameData.Telemetry;

using System.Collections.Generic;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("cosmetic_equipped")]
public class TelemetryEventCosmeticEquipped : TelemetryEvent, ITelemetryEventInvolvingCosmetic
{
	[JsonProperty("config_id")]
	public ulong ConfigId { get; set; }

	public IEnumerable<AnyConfigEnum> GetInvolvedCosmetics()
	{
		// The uint cast keeps only the low 32 bits in an unchecked context, so 0x100000005 becomes
		// 5.
		yield return (AnyConfigEnum)(uint)ConfigId;
	}
}
