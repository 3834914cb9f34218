/*
 * Debug flag for telemetry logging, exposed as a debug value and serialized under logtelemetry.
 */
using Newtonsoft.Json;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

public class SettingsDebug : WelteVikDebugger
{
    [DebugValue("logtelemetry")]
    [JsonProperty("logtelemetry")]
    public bool LogTelemetry { get; set; }
}
