/*
 * Immutable equipment upgrade entry with a level index and an enabled flag, which default to level
 * 0 and enabled.
 */
using Newtonsoft.Json;
using WelteVik.Generated;

namespace BirdGameData.Serialization;

public record UpgradeRecord(EquipmentUpgradeEnum UpgradeConfig, int LevelIndex=0, bool IsEnabled=true)
{
    [JsonProperty("upgrade_config_id")]
    public EquipmentUpgradeEnum UpgradeConfig { get;init; } = UpgradeConfig;
    
    [JsonProperty("level")]
    public int LevelIndex { get; init; } = LevelIndex;
    
    [JsonProperty("enabled")]
    public bool IsEnabled { get; init; } = IsEnabled;
}
