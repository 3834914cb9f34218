namespace BirdGameData.Telemetry;

using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

/// <summary>
/// Sent when the host bans a player from their lobby.
/// </summary>
[SerializedTypeId("player_banned")]
public class TelemetryEventPlayerBanned : TelemetryEvent
{
	[JsonProperty("banned_player_steam_id")]
	public ulong BannedPlayerSteamId { get; set; }
}
