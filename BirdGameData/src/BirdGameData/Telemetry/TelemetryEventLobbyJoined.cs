namespace BirdGameData.Telemetry;

using BirdGameData.Serialization;
using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

/// <summary>
/// Sent when this client joins or creates a lobby.
/// </summary>
[SerializedTypeId("lobby_joined")]
public class TelemetryEventLobbyJoined : TelemetryEvent
{
	/// <summary>
	/// Total player count in the lobby. Includes owner!
	/// </summary>
	[JsonProperty("player_count")]
	public int PlayerCount { get; set; }

	[JsonProperty("lobby_id")]
	public ulong LobbyId { get; set; }

	/// <summary>
	/// This client owns the lobby
	/// </summary>
	[JsonProperty("is_owner")]
	public bool IsOwner { get; set; }

	[JsonProperty("lobby_settings")]
	public LobbySettings LobbySettings { get; set; }

	/// <summary>
	/// Reports "Created" for the owner and "Joined" otherwise.
	/// </summary>
	public override string ToString()
	{
		string joinType = "Joined";
		if (this.IsOwner)
		{
			joinType = "Created";
		}

		return $"{joinType} lobby {this.LobbyId} with {this.PlayerCount} players. Had settings: {this.LobbySettings}";
	}
}
