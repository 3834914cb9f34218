/*
 * Telemetry event upgrade_bought recording the upgrade id, its level and purchase details, and
 * exposing the id for upgrade usage stats.
 */
namespace BirdGameData.Telemetry;

using System.Collections.Generic;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("upgrade_bought")]
public class TelemetryEventUpgradeBought : TelemetryEvent, ITelemetryEventInvolvingUpgrade
{
	[JsonProperty("config_id")]
	public EquipmentUpgradeEnum ConfigId { get; set; }

	[JsonProperty("level")]
	public int Level { get; set; }

	/// <summary>
	/// A single element; the level does not appear in the sequence.
	/// </summary>
	public IEnumerable<EquipmentUpgradeEnum> GetInvolvedUpgrades()
	{
		yield return ConfigId;
	}

	[JsonProperty("purchase_info")]
	public PurchaseInfo PurchaseInfo = new PurchaseInfo();
}
