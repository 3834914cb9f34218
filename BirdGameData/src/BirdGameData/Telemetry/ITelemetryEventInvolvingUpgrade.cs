namespace BirdGameData.Telemetry;

using System.Collections.Generic;
using WelteVik.Generated;

/// <summary>
/// Interface for events that involve upgrades by enum, allowing usage stats to be tracked
/// </summary>
public interface ITelemetryEventInvolvingUpgrade
{
    /// <summary>
    /// Return any upgrade enums involved in this event
    /// </summary>
	/// <returns>A list upgrade enums</returns>
    public IEnumerable<EquipmentUpgradeEnum> GetInvolvedUpgrades();
}
