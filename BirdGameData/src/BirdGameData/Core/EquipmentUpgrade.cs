/*
 * Holds one equipment upgrade config read from JSON: its repeat flag, level cap, price,
 * prerequisite upgrade, category and localized name and description. Upgrades compare by their
 * sort_order value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;
using Array = Godot.Collections.Array;
//source=EquipmentUpgradeGenerated.cs,config=EquipmentUpgrade


namespace BirdGameData.Core;

/// <summary>
/// The deserialized version of a 'EquipmentUpgrade' config
/// </summary>
[SerializedTypeId("EquipmentUpgrade")]
public class EquipmentUpgrade : Config, IComparable<Core.EquipmentUpgrade>
{
    /// <summary>
    /// The JSON key is_repeatable maps to CanLevelUp.
    /// </summary>
    [JsonProperty("is_repeatable")]
    public bool CanLevelUp { get; init; }
    [JsonProperty("sort_order")]
    public int SortOrder { get; init; }
	
	/// <summary>
    /// Localization: upgrade_name
    /// </summary>
    [JsonProperty("upgrade_name")]
    public LocalizedStringReference UpgradeNameLocalized { get; set; } = null!;
    
    /// <summary>
    /// Localization: upgrade_description
    /// </summary>
    [JsonProperty("upgrade_description")]
    public LocalizedStringReference UpgradeDescriptionLocalized { get; set; } = null!;
    
    /// <inheritdoc cref="IComparable{T}.CompareTo"/>
    public int CompareTo(Core.EquipmentUpgrade? other)
    {
        // The same instance compares equal before any field is read.
        if (ReferenceEquals(this, other))
            return 0;
        // A null other ranks below every upgrade, so nulls come first in an ascending sort.
        if (other is null)
            return 1;
        // For example, 3 against 5 gives a negative result. Equal values give 0, and an unstable
        // sort such as List.Sort leaves their order undefined.
        return SortOrder.CompareTo(other.SortOrder);
    }

    /// <summary>
    /// When these keys are missing from JSON, the initializer values stay: no dependency, one
    /// level, the default price and no category.
    /// </summary>
    [JsonProperty("dependency")]
    public EquipmentUpgradeEnum Dependency { get; init; } = EquipmentUpgradeEnum.None;
    [JsonProperty("repeat_count")]
    public int MaxLevel { get; init; } = 1;
    [JsonProperty("price")]
    public UpgradePrice Price { get; init; } = new UpgradePrice(1000f, 1.5f);
    [JsonProperty("category")]
    public EquipmentUpgradeCategoryEnum Category { get; init; } = EquipmentUpgradeCategoryEnum.None;
}
