/*
 * Builds one analytics row per cosmetic config, with a display name, a slot label and a DLC flag,
 * and counts the telemetry events passed to AddEvent. Equip events are counted only when their
 * config id equals this cosmetic's uid.
 */
using System.Dynamic;
using BirdGameData.Core;
using BirdGameData.Telemetry;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Telemetry;

namespace BirdGameData.Analytics;

public class CosmeticAnalytics : BaseAnalytics
{
    private readonly Config _config;

    public CosmeticAnalytics(Config config, bool isDlc)
    {
        _config = config;
        _isDlc = isDlc;
    }

    [DatabaseColumn("cosmetic_name", isPrimaryKey: true)]
    public string Name
    {
        get
        {
            // The uid enum name is the fallback for eyes, mouths and any apparel without a
            // localized name.
            var uidAsString = _config.UidAsEnum().ToString();
            if (_config is CosmeticApparel apparel)
            {
                // An id of 0 is treated as no player-facing name, so the uid name is returned
                // instead.
                if (apparel.PlayerFacingNameLocalized.Id != 0)
                {
                    return apparel.PlayerFacingNameLocalized.TranslatedWithFallbackLocale();
                }
            }

            return uidAsString;
        }
    }
    
    [DatabaseColumn("slot")]
    public string Slot
    {
        get
        {
            // Eyes and mouths get fixed labels, apparel reports its own slot enum, and any other
            // config type gives "Unknown".
            if (_config is CosmeticEye)
            {
                return "Eye";
            }
            else if (_config is CosmeticMouth)
            {
                return "Mouth";
            }
            else if (_config is CosmeticApparel apparel)
            {
                return apparel.Slot.ToString();
            }

            return "Unknown";
        }
    }
    
    [DatabaseColumn("is_dlc")]
    private bool _isDlc = false;

    [DatabaseColumn("number_of_times_bought")]
    private int _numberOfTimesBought = 0;

    [DatabaseColumn("number_of_times_equipped")]
    private int _numberOfTimesEquipped = 0;

    public override void AddEvent(WelteVikCore.Telemetry.TelemetryRowDownload row, TelemetryEvent payload)
    {
        if (payload is TelemetryEventCosmeticEquipped cosmeticEquipped)
        {
            if (cosmeticEquipped.ConfigId == _config.Uid())
            {
                _numberOfTimesEquipped++;
            }
        }

        if (payload is TelemetryEventApparelBought apparelBought)
        {
            _numberOfTimesBought++;
        }
    }
}
