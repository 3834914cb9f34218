/*
 * Builds the 3D model for a held item: the scene kind and a numeric id pick a Godot scene path,
 * which is loaded and instantiated. Whistle and seed-bag instances are then styled from config
 * data looked up by the same id.
 */
using System;
using BirdGame.Player;
using BirdGameData.Serialization;
using Godot;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.Items;

public enum ItemSceneType
{
    Empty,
    CosmeticCamera,
    Binoculars,
    Whistle,
    SeedBag,
}

public readonly record struct ItemVisualDescriptor(ItemSceneType ItemSceneType, uint SecretId)
{
    public static ItemVisualDescriptor Empty = new(ItemSceneType.Empty, 0);

    private string ScenePath
    {
        get
        {
            // Values outside the declared enum members throw ArgumentOutOfRangeException.
            return ItemSceneType switch
            {
                ItemSceneType.Empty => string.Empty,
                ItemSceneType.CosmeticCamera => "res://Scenes/Player/CameraAttachPoint.tscn",
                ItemSceneType.Binoculars => "res://Scenes/Player/BinocularsAttachPoint.tscn",
                ItemSceneType.Whistle => "res://Art/Player/ApparelScenes/WhistleFunctional.tscn",
                ItemSceneType.SeedBag => "res://Art/Player/ApparelScenes/SeedFunctional.tscn",
                _ => throw new ArgumentOutOfRangeException()
            };
        }
    }

    public string ThumbnailId()
    {
        // Whistle with SecretId 7 gives "Whistle_7".
        return $"{ItemSceneType}_{SecretId}";
    }

    public Node3D InstantiateModel()
    {
        var scene = SecretResourceLoader.LoadTyped<PackedScene>(ScenePath);

        // A failed load yields a bare node instead of null.
        if (scene == null)
            return new Node3D(); // Return an empty node if not found

        var instance = scene.Instantiate<Node3D>();

        if (instance is WhistleFunctional whistleFunctional)
        {
            // The id is read as a bird species; a missing species or texture falls back to
            // MissingTexture.
            var texture = ConfigServer.Instance.GetInstance<BirdGameData.Core.BirdSpecies>(SecretId)?.StripeTexture;
            whistleFunctional.ApplyTexture(texture ?? SerializationConstants.MissingTexture);
        }

        if (instance is SeedFunctional seedFunctional)
        {
            // The id is read as a seed type; if none is found, the instance keeps its scene
            // defaults.
            var seedType = ConfigServer.Instance.GetInstance<BirdGameData.Core.SeedType>(SecretId);
            if (seedType != null)
                seedFunctional.ApplySeedType(seedType);
        }

        return instance;
    }
}
