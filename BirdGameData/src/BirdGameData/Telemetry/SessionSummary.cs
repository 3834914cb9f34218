/*
 * Per-session counters of photos taken and lobbies joined, both starting at zero and written as
 * JSON fields.
 */
namespace BirdGameData.Telemetry;

public class SessionSummary
{
	[Newtonsoft.Json.JsonProperty("number_of_pictures_taken")]
	public int NumberOfPicturesTaken = 0;

	[Newtonsoft.Json.JsonProperty("number_of_lobbies_joined")]
	public int NumberOfLobbiesJoined = 0;

	public override string ToString()
	{
		return $"Joined {NumberOfLobbiesJoined} lobbies, Took {NumberOfPicturesTaken} pictures";
	}
}
