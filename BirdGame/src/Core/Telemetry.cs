/*
 * Turns game events into telemetry rows and queues them. Update then sends the whole queue as one
 * batched request through the SendEventsRequested event. It does so at most once per five-second
 * timer period, and only while no request is marked in progress. Nothing is sent until the player
 * has finished the consent flow with telemetry allowed; until then the queue is trimmed toward 25
 * entries. An app-stopped row is written to a file on quit and queued by SendDataFromLastSession
 * on the next launch, and SendUnsentFiles re-queues rows saved as JSON files.
 */
using BirdGameData;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using System;
using System.Collections.Generic;
using System.Linq;
using WelteVikCore;
using WelteVikCore.Core;
using WelteVikCore.Telemetry;
using WelteVikGodot.Core;
using Newtonsoft.Json;

namespace BirdGame.Core;

public class Telemetry
{

    public interface IRequest
    {
        string EventTypeName { get; }
    }

    public interface IRequestWithRows : IRequest
    {
        IEnumerable<TelemetryRowUpload> GetRows();
    }

    private class AddRowsRequest : IRequestWithRows
    {
        public List<TelemetryRowUpload> Rows { get; } = new();
        IEnumerable<TelemetryRowUpload> IRequestWithRows.GetRows() => Rows;

        /// <summary>
        /// Label for logging: rows with ids "A" and "B" give "Batch: [A, B]", a single row gives
        /// its id alone, and no rows give the empty-batch text.
        /// </summary>
        public string EventTypeName
        {
            get
            {
                if (Rows.Count == 0)
                    return "None (empty batch)";
                if (Rows.Count == 1)
                    return Rows[0].EventTypeId;
                return $"Batch: [{string.Join(", ", Rows.Select(a => a.EventTypeId))}]";
            }
        }
    }

    /// <summary>
    /// One queued row; Update flattens these into a single AddRowsRequest.
    /// </summary>
    private readonly record struct AddSingleRowRequest(TelemetryRowUpload Row) : IRequestWithRows
    {
        public IEnumerable<TelemetryRowUpload> GetRows()
        {
            yield return Row;
        }

        public string EventTypeName => Row.EventTypeId;
    }

    private readonly string _playerId;
    private readonly SaveFile _saveFile;

    private readonly Session _session;
    private readonly Settings _settings;
    /// <summary>
    /// Counts down by dt in Update and is set to 5 only when a batch is sent, so it starts at 0 and
    /// the first flush can happen at once.
    /// </summary>
    private float _timer;
    private readonly Queue<IRequest> _requestQueue = new();
    /// <summary>
    /// Update sends nothing while this is non-null.
    /// </summary>
    public IRequest InProgressRequest;

    enum TelemetryConsentStatus
    {
        Undecided,
        Accepted,
        Denied
    }

    public Telemetry(Session session, string playerId, Settings settings, SaveFile saveFile)
    {
        _session = session;
        _playerId = playerId;
        _settings = settings;
        _saveFile = saveFile;
    }

    public void Send(TelemetryEvent telemetryEvent) => SendEntry(Pack(telemetryEvent));
    
    /// <summary>
    /// Stamps the row with the player id, the session's telemetry id and a "branch version" string.
    /// </summary>
    private TelemetryRowUpload Pack(TelemetryEvent telemetryEvent)
    {
        WelteVikVersion version = VersionManager.GetVersion();
        return telemetryEvent.PackSelf(_playerId, _session.TelemetryId, $"{version.BuildBranch} {version.Version}");
    }

    public void DumpTelemetryRowLocally(IFileSystem telemetryFiles, TelemetryRowUpload entry)
    {
        // Each file name joins the event type with the current millisecond time, so separate dumps
        // get separate files unless they share both.
        telemetryFiles.WriteToFile($"{entry.EventTypeId}_{TimeUtilities.TimeNowMilliseconds()}.json", JsonConvert.SerializeObject(entry, Formatting.Indented));
    }
    
    public void AppendTelemetryRowToLocalFile(IFileSystem telemetryFiles, TelemetryRowUpload entry)
    {
        // Serialization or write errors are logged and swallowed, so callers never see an
        // exception.
        try
        {
            string contents = JsonConvert.SerializeObject(entry);
            telemetryFiles.AppendToFile($"SentTelemetry", contents);
        }
        catch (Exception e)
        {
            LocalClient.Error($"Failed to write telemetry log: {e}");
        }
    }
    
    public void SendUnsentFiles()
    {
        // ToList snapshots the listing before files are deleted inside the loop.
        foreach (string fileName in SerializationConstants.UnsentTelemetryDirectory.GetFilesAt(".", "json", true).ToList())
        {
            string contents = SerializationConstants.UnsentTelemetryDirectory.ReadFile(fileName);
            TelemetryRowUpload data = GameConstants.JsonDeserializeSafe<TelemetryRowUpload>(contents);
            if (data != null)
                SendEntry(data);
            // Runs even when deserialization yields null, so unreadable files are removed rather
            // than retried.
            SerializationConstants.UnsentTelemetryDirectory.DeleteFile(fileName);
        }
    }

    private void SendEntry(TelemetryRowUpload telemetryEventDatabaseEntry)
    {
        _requestQueue.Enqueue(new AddSingleRowRequest(telemetryEventDatabaseEntry));
    }

    public event Action<IRequest> SendEventsRequested;

    public void Update(float dt)
    {
        if (GetConsentStatus() != TelemetryConsentStatus.Accepted)
        {
            // Drops one oldest entry per update while more than 25 are queued, so a larger backlog
            // shrinks over several updates.
            if (_requestQueue.Count > 25)
                _requestQueue.Dequeue();
            return;
        }

        _timer -= dt;
        if (_timer > 0)
            return;
        
        if (InProgressRequest == null && _requestQueue.Count > 0)
        {
            // The whole queue is taken and cleared; entries that carry no rows contribute nothing
            // and are lost.
            var requests = _requestQueue.ToList();
            _requestQueue.Clear();
            if (GetConsentStatus() == TelemetryConsentStatus.Accepted)
            {
                AddRowsRequest request = new AddRowsRequest();
                request.Rows.AddRange(requests.SelectMany(a => a is IRequestWithRows withRows ? withRows.GetRows() : Array.Empty<TelemetryRowUpload>()));
                SendRequest(request);
            }
        }
    }

    void DumpUnsentTelemetry()
    {
        if (_requestQueue.Count <= 0) return;
        if (_requestQueue.Dequeue() is not IRequestWithRows request) return;
        foreach (TelemetryRowUpload row in request.GetRows())
        {
            DumpTelemetryRowLocally(SerializationConstants.UnsentTelemetryDirectory, row);
        }
    }

    private void SendRequest(IRequest request)
    {
        // Wait before the next flush: with dt of 0.5 the timer reaches zero after 10 updates.
        _timer = 5f;
        SendEventsRequested?.Invoke(request);
        InProgressRequest = request;
    }
    
    public void SendDataFromLastSession()
    {
        // Reads the row written by OnApplicationQuit; the file is deleted afterwards whether or
        // not it parsed, so the row is queued at most once.
        TelemetryRowUpload lastSessionTerminationData = GameConstants.JsonDeserializeSafe<TelemetryRowUpload>(SerializationConstants.AppDataFiles.ReadFile(SerializationConstants.LastSessionFileName));
        if (lastSessionTerminationData != null)
        {
            if (_settings.Debug.LogTelemetry)
                LocalClient.Print("TELE: Found info from last session");
            SendEntry(lastSessionTerminationData);
        }
        SerializationConstants.AppDataFiles.DeleteFile(SerializationConstants.LastSessionFileName);
    }

    public void OnApplicationQuit()
    {
        TelemetryEventAppStopped eventCloseApp = new TelemetryEventAppStopped()
        {
            SessionDuration = DateTime.Now - _session.StartTime,
            SessionSummary = _session.Summary,
        };
        SerializationConstants.AppDataFiles.WriteToFile(SerializationConstants.LastSessionFileName, JsonConvert.SerializeObject(Pack(eventCloseApp), Formatting.Indented));
    }
    
    private TelemetryConsentStatus GetConsentStatus()
    {
        // Undecided until the consent flow finishes, whatever AllowTelemetry holds.
        if (!_saveFile.HasFinishedTelemetryFlow)
            return TelemetryConsentStatus.Undecided;
        return _settings.AllowTelemetry ? TelemetryConsentStatus.Accepted : TelemetryConsentStatus.Denied;
    }
}
