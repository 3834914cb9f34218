using System;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;
using Array = Godot.Collections.Array;
//source=ItemTypeGenerated.cs,config=ItemType


namespace BirdGameData.Core;

/// <summary>
/// The deserialized version of a 'ItemType' config
/// </summary>
[SerializedTypeId("ItemType")]
public class ItemType : Config
{
    /// <summary>
    /// A missing "is_consumable" reads as false.
    /// </summary>
    [JsonProperty("is_consumable")]
    public bool IsConsumable { get; init; }
    /// <summary>
    /// There is no explicit default, so a missing key gives the enum's default value.
    /// </summary>
    [JsonProperty("upgrade_category")]
    public EquipmentUpgradeCategoryEnum UpgradeCategory { get; init; }
}
