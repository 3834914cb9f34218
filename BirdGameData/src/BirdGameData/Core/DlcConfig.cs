/*
 * Configures a DLC by its numeric app id, serialized under the key app_id.
 */
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;

namespace BirdGameData.Core;

[SerializedTypeId("Dlc")]
public class DlcConfig : Config
{
    [JsonProperty("app_id")] public uint AppId { get; set; }
}
