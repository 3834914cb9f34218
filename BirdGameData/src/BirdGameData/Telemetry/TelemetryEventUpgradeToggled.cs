/*
 * Telemetry event upgrade_toggled recording an upgrade id and whether it is enabled, and reporting
 * that id for upgrade usage stats.
 */
namespace BirdGameData.Telemetry;

using System.Collections.Generic;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("upgrade_toggled")]
public class TelemetryEventUpgradeToggled : TelemetryEvent, ITelemetryEventInvolvingUpgrade
{
	[JsonProperty("config_id")]
	public EquipmentUpgradeEnum ConfigId { get; set; }

	[JsonProperty("is_enabled")]
	public bool IsEnabled { get; set; }

	/// <summary>
	/// Yields the id whether the toggle turned the upgrade on or off.
	/// </summary>
	public IEnumerable<EquipmentUpgradeEnum> GetInvolvedUpgrades()
	{
		yield return ConfigId;
	}
}
