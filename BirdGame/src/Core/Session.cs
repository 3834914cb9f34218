/*
 * Per-run record holding a fresh random telemetry id, the local start time and an empty summary.
 */
using System;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;

namespace BirdGame.Core;

public class Session
{
    public string TelemetryId { get; } = Guid.NewGuid().ToString();

    public DateTime StartTime { get; } = DateTime.Now;
    
    public SessionSummary Summary { get; } = new();
}
