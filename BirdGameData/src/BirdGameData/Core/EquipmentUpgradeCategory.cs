using System;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;
using Array = Godot.Collections.Array;
//source=EquipmentUpgradeCategoryGenerated.cs,config=EquipmentUpgradeCategory


namespace BirdGameData.Core;

/// <summary>
/// The deserialized version of a 'EquipmentUpgradeCategory' config
/// </summary>
[SerializedTypeId("EquipmentUpgradeCategory")]
public class EquipmentUpgradeCategory : Config
{
	
	/// <summary>
    /// Localization: name
    /// </summary>
    [JsonProperty("name")]
    public LocalizedStringReference CategoryNameLocalized { get; set; } = null!;
    
}
