using Newtonsoft.Json;

namespace BirdGameData.Core;

/// <summary>
/// Identifies one spawned bird: the world session it lived in and its bird id there. Bird ids restart
/// in each world, so the session id keeps birds of different worlds apart.
/// </summary>
public readonly record struct BirdInstanceId(
    [property: JsonProperty("world_session_id")] uint WorldSessionId,
    [property: JsonProperty("bird_id")] int BirdId);
