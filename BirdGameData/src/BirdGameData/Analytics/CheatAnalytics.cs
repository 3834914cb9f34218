/*
 * Records a cheat command, its arguments and the player who ran it from telemetry passed to
 * AddEvent; other event types change nothing. Each cheat event overwrites the previous values, so
 * the row keeps only the latest one seen.
 */
using System.Linq;
using BirdGameData.Telemetry;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

public class CheatAnalytics: BaseAnalytics
{
    [DatabaseColumn("player_id", isPrimaryKey: false)]
    public string PlayerId { get; private set; } = "unknown";

    [DatabaseColumn("number_of_cheats_used_by_player", isPrimaryKey: false)]
    public int NumberOfCheatsUsedByPlayer { get; set; }

    [DatabaseColumn("command", isPrimaryKey: false)]
    private string _command = string.Empty;

    [DatabaseColumn("args", isPrimaryKey: false)]
    private string _args = string.Empty;
    
    public override void AddEvent(TelemetryRowDownload row, TelemetryEvent payload)
    {
        if (payload is TelemetryEventCheatUsed cheatUsed)
        {
            _command = cheatUsed.Command;
            // Arguments are joined by single spaces, so "10" and "gold" become "10 gold".
            _args = string.Join(" ", cheatUsed.Args);
            PlayerId = row.PlayerId;
        }
    }
}
