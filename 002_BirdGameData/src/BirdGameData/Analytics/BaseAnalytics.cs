using System.Reflection;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

/// <summary>
/// One row of an analytics table, built from telemetry rows. Its columns are the members marked
/// with DatabaseColumn, in this class and its base classes.
/// </summary>
public abstract class BaseAnalytics
{
    private readonly List<(TelemetryRowDownload Row, TelemetryEvent Payload)> _sortedEvents = new();

    /// <summary>
    /// Every event added through AddEventToSortedList, oldest first.
    /// </summary>
    public IReadOnlyList<(TelemetryRowDownload Row, TelemetryEvent Payload)> SortedEvents => _sortedEvents;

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

    /// <summary>
    /// The column names and current values of this row, base class columns first.
    /// </summary>
    public IEnumerable<(string Name, object? Value, bool IsPrimaryKey)> GetColumns()
    {
        var types = new List<Type>();
        for (var type = GetType(); type != null && type != typeof(object); type = type.BaseType)
        {
            types.Insert(0, type);
        }

        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (var type in types)
        {
            foreach (var member in type.GetMembers(flags))
            {
                var column = member.GetCustomAttribute<DatabaseColumnAttribute>();
                if (column is null)
                {
                    continue;
                }

                object? value = member switch
                {
                    FieldInfo field => field.GetValue(this),
                    PropertyInfo property => property.GetValue(this),
                    _ => null
                };
                yield return (column.Name, value, column.IsPrimaryKey);
            }
        }
    }
}
