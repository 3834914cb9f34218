/*
 * Tallies purchase and toggle events for the upgrade given at construction, keyed by that
 * upgrade's enum name. AddEvent adds one to the bought count for each upgrade-bought event, splits
 * toggle events into on and off counts by IsEnabled, and ignores all other event types. Unlike the
 * player and session classes, it does not pass events on to AddEventToSortedList.
 */
using BirdGameData.Core;
using BirdGameData.Telemetry;
using WelteVik.Generated;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

public class UpgradeAnalytics : BaseAnalytics
{
    private readonly EquipmentUpgrade _upgrade;

    [DatabaseColumn("total_times_bought")]
    private int _totalTimesBought;
    [DatabaseColumn("total_times_toggled_off")]
    private int _totalTimesToggledOff;
    [DatabaseColumn("total_times_toggled_on")]
    private int _totalTimesToggledOn;

    public UpgradeAnalytics(EquipmentUpgrade upgrade)
    {
        _upgrade = upgrade;
    }

    /// <summary>
    /// The key is the enum name, so two instances built for the same upgrade share one key.
    /// </summary>
    [DatabaseColumn("upgrade_name", isPrimaryKey: true)]
    public string UpgradeName => _upgrade.UidAsEnum().ToString();

    public override void AddEvent(TelemetryRowDownload row, TelemetryEvent payload)
    {
        if (payload is TelemetryEventUpgradeBought upgradeBought)
        {
            _totalTimesBought++;
        }

        if (payload is TelemetryEventUpgradeToggled upgradeToggled)
        {
            if (upgradeToggled.IsEnabled)
            {
                _totalTimesToggledOn++;
            }
            else
            {
                _totalTimesToggledOff++;
            }
        }
    }
}
