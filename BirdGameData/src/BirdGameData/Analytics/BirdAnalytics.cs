/*
 * Builds one analytics row per bird species, keyed by the species enum name, and fills it as
 * telemetry events are fed through AddEvent one at a time. It counts the developed-photo events
 * whose species list includes this bird, and keeps a running total of stars from stars-gained
 * events.
 */
using System;
using BirdGameData.Core;
using BirdGameData.Telemetry;
using WelteVik.Generated;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

public class BirdAnalytics: BaseAnalytics
{
    private readonly BirdSpecies _config;

    public BirdAnalytics(BirdSpecies config)
    {
        _config = config;
    }

    /// <summary>
    /// The name is re-read from the config on each access, so the key always follows the config's
    /// uid.
    /// </summary>
    [DatabaseColumn("bird_name", isPrimaryKey: true)]
    public string Name => _config.UidAsEnum().ToString();

    [DatabaseColumn("rarity")]
    private string Rarity => _config.Rarity.ToString();

    [DatabaseColumn("number_of_times_included_in_develop", isPrimaryKey: false)]
    private int _numberOfTimesIncludedInDevelop;
    
    [DatabaseColumn("total_stars_gained", isPrimaryKey: false)]
    private int _totalStarsGained;

    public override void AddEvent(WelteVikCore.Telemetry.TelemetryRowDownload row, TelemetryEvent payload)
    {
        if (payload is TelemetryEventPhotosDeveloped developed)
        {
            // A single developed event adds at most one, however many photos of this bird it
            // covers.
            if (developed.BirdSpeciesUsed.Contains(_config.UidAsEnum()))
            {
                _numberOfTimesIncludedInDevelop++;
            }
        }

        if (payload is TelemetryEventStarsGained starsGained)
        {
            _totalStarsGained += starsGained.GainedStars;
        }
    }
}
