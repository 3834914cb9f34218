/*
 * Maps item ids to client-side item objects and to 3D models. ClientItem looks the id up in a
 * static dictionary shared by all callers; on a miss it builds an object from the id's item type
 * and stores it, so later lookups of an equal id reuse it. InstantiateModel builds a fresh node on
 * every call from the type's cached packed scene, falling back to a small placeholder cube when
 * that scene is not valid.
 */
using System.Collections.Generic;
using BirdGame.Items;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public static class ItemIdExtensions
{
    /// <summary>
    /// Filled lazily and never cleared, so each cached object lives for the rest of the run.
    /// </summary>
    private static readonly Dictionary<ItemId, ClientItem> _itemIdToItem = new();

    public static ClientItem ClientItem(this ItemId itemId)
    {
        return GetOrCreateClientItem(itemId);
    }

    private static ClientItem? GetOrCreateClientItem(ItemId itemId)
    {
        if (_itemIdToItem.TryGetValue(itemId, out var item)) return item;

        var newItem = InstantiateItem(itemId);
        if (newItem == null) return null;

        _itemIdToItem[itemId] = newItem;

        return newItem;
    }

    private static ClientItem? InstantiateItem(ItemId itemId)
    {
        // Only seeds, whistles and warp totems receive the combinatoric config id; the other types
        // ignore it.
        switch (itemId.ItemType)
        {
            case ItemTypeEnum.Binoculars:
                return new BinocularsItem();
            case ItemTypeEnum.Camera:
                return new CameraItem();
            case ItemTypeEnum.Seed:
                return new SeedItem(itemId.CombinatoricConfigId);
            case ItemTypeEnum.Whistle:
                return new WhistleItem(itemId.CombinatoricConfigId);
            case ItemTypeEnum.WarpTotem:
                return new WarpTotemItem(itemId.CombinatoricConfigId);
            case ItemTypeEnum.ShinyBell:
                return new ShinyBellItem();
            case ItemTypeEnum.SelfieStick:
                return new SelfieStickItem();
        }

        // Create an Empty item so we don't crash.
        LocalClient.Print($"Unable to create Client item for item type: {itemId.ItemType}");
        return new EmptyClientItem();
    }

    public static Node3D InstantiateModel(this ItemId self)
    {
        var cachedModel = self.ItemType.ReadOrDefault().ModelScene.CachedPackedScene;
        // An invalid scene yields the placeholder cube instead of failing, so callers always get a
        // node back.
        if (!cachedModel.IsValid()) return CreateMissingItemModel();

        // Instantiate the Node
        var instance = cachedModel.LoadAndInstantiate();

        // Configure the model if needed
        if (instance is IItemFunctionalScene functionalScene)
            functionalScene.ApplyCombinatoricConfig((uint)self.CombinatoricConfigId);

        // Only scenes implementing IItemFunctionalScene get the config id, cast to uint; other
        // scenes are returned exactly as loaded.
        return instance;
    }

    private static Node3D CreateMissingItemModel()
    {
        // Builds a 0.25-unit cube with the missing texture, so an item without a model still shows
        // up in the scene.
        var meshInstance = new MeshInstance3D();
        var newMesh = new BoxMesh();
        newMesh.Material = new StandardMaterial3D { AlbedoTexture = SerializationConstants.MissingTexture };
        meshInstance.Mesh = newMesh;
        newMesh.Size = new Vector3(0.25f, 0.25f, 0.25f);
        return meshInstance;
    }
}
