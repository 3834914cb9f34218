using System;
using System.Diagnostics.CodeAnalysis;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;
using Array = Godot.Collections.Array;
using BirdGameData.Serialization;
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

    /// <summary>
    /// The kind of config that tells items of this type apart (a seed type, a species, a biome), or
    /// None when the type has one item only.
    /// </summary>
    [JsonProperty("combinatoric_config_type")]
    public ConfigTypeEnum CombinatoricConfigType { get; init; }

    /// <summary>
    /// The price; for species and rarities it is multiplied by the rarity's score value.
    /// </summary>
    [JsonProperty("price_factor")]
    public int PriceFactor { get; init; } = 100;

    /// <summary>
    /// The item's name; {0} is the name of its config, e.g. "Seeds: {0}".
    /// </summary>
    [JsonProperty("name_template")]
    public LocalizedStringReference NameTemplate { get; init; } = new(0);

    [JsonProperty("model_scene")]
    public PackedSceneReferenceTyped<Node3D> ModelScene { get; init; } = new();

    [JsonProperty("equip_animation")]
    public ItemEquipAnimation EquipAnimation { get; init; }

    [JsonProperty("use_animation")]
    public ItemUseAnimation UseAnimation { get; init; }

    /// <summary>
    /// Where the model sits in the hand, relative to the usual hold position.
    /// </summary>
    [JsonProperty("offset_in_hand")]
    public SerializedVector3 OffsetInHand { get; set; }

    [JsonProperty("thumbnail_position_offset")]
    public SerializedVector3 ThumbnailPositionOffset { get; init; }

    [JsonProperty("thumbnail_swivel_angles_degrees")]
    public SerializedVector3 ThumbnailSwivelAnglesDegrees { get; init; }

    [JsonProperty("thumbnail_scale")]
    public float ThumbnailScale { get; init; } = 1f;
}
