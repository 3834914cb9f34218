using Newtonsoft.Json;
using WelteVik.Generated;

namespace BirdGameData.Serialization;

/// <summary>
/// One guidebook slot: a species in one pose.
/// </summary>
public readonly record struct GuidebookKey(
    [property: JsonProperty("species")] BirdSpeciesEnum Species,
    [property: JsonProperty("pose")] GuidebookPose Pose)
{
    /// <summary>
    /// The key used in the saved guidebook table: species uid and pose number, e.g. "1534843988_2".
    /// </summary>
    public string Serialized() => $"{(uint)Species}_{(int)Pose}";
}
