using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

/// <summary>
/// One row of an analytics table, built from telemetry rows. Its columns are the members marked
/// with DatabaseColumn.
/// </summary>
public abstract class BaseAnalytics
{
    private readonly List<(TelemetryRowDownload Row, TelemetryEvent Payload)> _sortedEvents = new();

    public abstract void AddEvent(TelemetryRowDownload row, TelemetryEvent payload);

    /// <summary>
    /// Keeps the events ordered by creation time; events with equal times keep the order they were
    /// added in.
    /// </summary>
    protected void AddEventToSortedList(TelemetryRowDownload row, TelemetryEvent payload)
    {
        var index = _sortedEvents.FindLastIndex(a => a.Row.CreatedAtTimeStamp <= row.CreatedAtTimeStamp);
        _sortedEvents.Insert(index + 1, (row, payload));
    }
}
