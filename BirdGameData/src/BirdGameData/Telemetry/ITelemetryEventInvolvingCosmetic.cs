namespace BirdGameData.Telemetry;

using System.Collections.Generic;
using WelteVik.Generated;

/// <summary>
/// Interface for events that involve cosmetics by enum, allowing usage stats to be tracked
/// </summary>
public interface ITelemetryEventInvolvingCosmetic
{
    /// <summary>
    /// Return any cosmetic enums involved in this event
    /// </summary>
	/// <returns>A list of cosmetic enums</returns>
    public IEnumerable<AnyConfigEnum> GetInvolvedCosmetics();
}
