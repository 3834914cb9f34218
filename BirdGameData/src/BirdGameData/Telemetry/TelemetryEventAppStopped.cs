/*
 * Telemetry event app_stopped reporting how long the session ran and its summary counts.
 */
namespace BirdGameData.Telemetry;

using System;
using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

[SerializedTypeId("app_stopped")]
public class TelemetryEventAppStopped : TelemetryEvent
{
	[JsonProperty("session_duration")]
	public TimeSpan SessionDuration = TimeSpan.Zero;

	/// <summary>
	/// Starts as a summary with both counts at zero.
	/// </summary>
	[JsonProperty("session_summary")]
	public SessionSummary SessionSummary = new SessionSummary();
}
