/*
 * Base for held items. Each item keeps one overlay instance under a shared UI root and builds a
 * thumbnail model on request. Subclasses supply per-frame Process, overlay visibility and a
 * secondary-button texture. An item with no overlay scene clears the root instead.
 */
using System;
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Items
{
    public abstract class ClientItem
    {
        private readonly CachedPackedScene<ItemOverlay> _overlayPrefab;
        private ItemOverlay _spawnedOverlayInstance;

        protected ClientItem(CachedPackedScene<ItemOverlay> overlayScene, ItemId itemId)
        {
            _overlayPrefab = overlayScene;
            ItemId = itemId;
        }

        public ItemId ItemId { get; }
        public ItemTypeEnum ItemType() => ItemId.ItemType;

        public abstract void Process(float dt, SecretInput input, Settings settings, Inventory inventory, WorldState state,
            GameCoreState coreState);

        /// <summary>
        /// Visibility is reapplied on every call, so subclasses can show or hide the overlay
        /// without respawning it.
        /// </summary>
        public void SpawnOverlayIfNotAlready(Control root)
        {
            if (_overlayPrefab == null)
            {
                root.QueueFreeAllChildren();
                return;
            }

            root.Visible = ShouldShowOverlay();
            SpawnInstanceIfNotAlready(root, ref _spawnedOverlayInstance, _overlayPrefab);
        }

        public abstract bool ShouldShowOverlay();

        /// <summary>
        /// Every child except the cached instance is freed. If another item's overlay replaced it,
        /// a new instance is created and bound to this item.
        /// </summary>
        private void SpawnInstanceIfNotAlready<T>(Control root, ref T instance, CachedPackedScene<T> prefab)
            where T : ItemOverlay
        {
            var found = false;
            foreach (var child in root.GetChildren())
            {
                if (instance == child)
                {
                    found = true;
                    continue;
                }

                child.QueueFree();
            }

            if (!found)
            {
                instance = prefab.LoadAndInstantiate();
                root.AddChild(instance);
                instance.SetupWithItem(this);
            }
        }

        public Image Thumbnail(ThumbnailGenerator thumbnailGenerator, Action<Image> onReady = null)
        {
            return thumbnailGenerator.GetOrGenerateThumbnail(ThumbnailInfo(), onReady);
        }

        public void RegenerateThumbnail(ThumbnailGenerator thumbnailGenerator)
        {
            thumbnailGenerator.RegenerateThumbnail(ThumbnailInfo());
        }

        /// <summary>
        /// The thumbnail is keyed by ItemId.ThumbnailId; GenerateThumbnail builds the model when
        /// the generator needs it.
        /// </summary>
        private ThumbnailInfo ThumbnailInfo()
        {
            return new ThumbnailInfo(GenerateThumbnail, ItemId.ThumbnailId());
        }

        private Node3D GenerateThumbnail(Action<Vector3> setSwivelRotation)
        {
            var model = ItemId.InstantiateModel();
            var itemType = ItemId.ItemType.ReadOrDefault();
            
            // The offset is multiplied by the scale, so it is given in unscaled model units.
            model.Position = itemType.ThumbnailPositionOffset.ToVector3() * itemType.ThumbnailScale;
            model.Scale = new Vector3(itemType.ThumbnailScale, itemType.ThumbnailScale, itemType.ThumbnailScale);
            setSwivelRotation(itemType.ThumbnailSwivelAnglesDegrees.ToVector3());
            return model;
        }

        public abstract Texture2D SecondaryButtonTexture();

    }
}
