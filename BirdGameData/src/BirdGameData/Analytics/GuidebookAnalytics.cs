/*
 * Totals the stars one player has gained for one guidebook entry, identified by the species and
 * pose taken from the key given at construction. GameAnalytics creates one per player and entry
 * and feeds it only StarsGained events; the private fields are written out under their
 * DatabaseColumn names.
 */
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using WelteVik.Generated;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

public class GuidebookAnalytics : BaseAnalyticsWithSimplePrimaryKey
{
    [DatabaseColumn("bird", false)]
    private BirdSpeciesEnum _bird;
    [DatabaseColumn("pose", false)]
    private GuidebookPose _pose;
    [DatabaseColumn("total_stars", false)]
    private int _totalStars;
    [DatabaseColumn("player_id", false)]
    private string _playerId = string.Empty;

    public GuidebookAnalytics(string playerId, GuidebookKey guidebookKey)
    {
        _playerId = playerId;
        _bird = guidebookKey.Species;
        _pose = guidebookKey.Pose;
    }

    public override void AddEvent(TelemetryRowDownload row, TelemetryEvent payload)
    {
        if (payload is TelemetryEventStarsGained starsGainedEvent)
        {
            _totalStars += starsGainedEvent.GainedStars;
        }
    }
}
