// Replaces the studio framework: telemetry events and the rows they travel in (uploaded by the game, downloaded for analytics).
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using WelteVikCore.Configuration;

namespace WelteVikCore.Telemetry;

/// <summary>The base of every telemetry event; its class's [SerializedTypeId] is the event type id.</summary>
public abstract partial class TelemetryEvent
{
    private static Dictionary<string, Type>? _typesById;

    /// <summary>The [SerializedTypeId] of this event's class, or its class name when it has none.</summary>
    [JsonIgnore]
    public string EventTypeId => GetType().GetCustomAttribute<SerializedTypeIdAttribute>(false)?.TypeId ?? GetType().Name;

    /// <summary>A row holding this event as JSON, stamped with who sent it, from which session and build, and when.</summary>
    public TelemetryRowUpload PackSelf(string playerId, string sessionId, string branch)
    {
        return new TelemetryRowUpload
        {
            EventTypeId = EventTypeId,
            PlayerId = playerId,
            SessionId = sessionId,
            Branch = branch,
            CreatedAtTimeStamp = DateTime.UtcNow,
            Payload = JsonConvert.SerializeObject(this),
        };
    }

    /// <summary>The concrete TelemetryEvent class with this [SerializedTypeId] in the loaded assemblies.</summary>
    internal static Type? FindEventType(string eventTypeId)
    {
        if (_typesById == null || !_typesById.ContainsKey(eventTypeId))
        {
            _typesById = ConfigServer.FindTypesWithId(typeof(TelemetryEvent));
        }

        return _typesById.GetValueOrDefault(eventTypeId);
    }
}

/// <summary>What the game sends: one event as JSON with its sender, session, build and time.</summary>
public partial class TelemetryRowUpload
{
    [JsonProperty("event_type_id")] public string EventTypeId { get; set; } = string.Empty;
    [JsonProperty("player_id")] public string PlayerId { get; set; } = string.Empty;
    [JsonProperty("session_id")] public string SessionId { get; set; } = string.Empty;
    [JsonProperty("branch")] public string Branch { get; set; } = string.Empty;
    [JsonProperty("created_at")] public DateTime CreatedAtTimeStamp { get; set; }
    [JsonProperty("payload")] public string Payload { get; set; } = "{}";
}

/// <summary>A stored row read back for analytics; ReadPayload turns it back into its event.</summary>
public partial class TelemetryRowDownload : TelemetryRowUpload
{
    /// <summary>The event, as an instance of the class its EventTypeId names; null for an unknown type or bad JSON.</summary>
    public TelemetryEvent? ReadPayload()
    {
        var type = TelemetryEvent.FindEventType(EventTypeId);
        if (type == null)
        {
            return null;
        }

        try
        {
            return JsonConvert.DeserializeObject(Payload, type) as TelemetryEvent;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
