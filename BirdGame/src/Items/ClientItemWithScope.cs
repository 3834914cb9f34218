/*
 * Adds zoom notches and scope toggling to an item. Subclasses define the notch count, the
 * notch-to-zoom mapping and whether zoom is kept between scope openings. HandleScopeInAndOut must
 * run each frame to update IsScoped, which also drives overlay visibility.
 */
using BirdGame.Core;
using BirdGameData.Serialization;
using WelteVikGodot.Core;

namespace BirdGame.Items
{
    public abstract class ClientItemWithScope : ClientItem
    {
        protected ClientItemWithScope(CachedPackedScene<ItemOverlay> uiOverlayScene, ItemId itemId)
            : base(uiOverlayScene, itemId)
        {
            // Starts at notch 1. The null inventory skips the upper clamp.
            ZoomOneNotch(1, null);
        }

        public int TargetZoomNotchIndex { get; private set; }

        public float TargetZoomLevel => ConvertNotchIndexToZoomLevel(TargetZoomNotchIndex);

        public bool IsScoped { get; private set; }

        /// <summary>
        /// Keeps the index within 0..NumberOfZoomIncrements. A null inventory leaves it unbounded
        /// above.
        /// </summary>
        public void ZoomOneNotch(int sign, Inventory inventory)
        {
            TargetZoomNotchIndex += sign;
            if (TargetZoomNotchIndex < 0)
            {
                TargetZoomNotchIndex = 0;
            }

            if (inventory != null && TargetZoomNotchIndex > NumberOfZoomIncrements(inventory))
            {
                TargetZoomNotchIndex = NumberOfZoomIncrements(inventory);
            }
        }

        protected abstract int NumberOfZoomIncrements(Inventory inventory);

        protected abstract float ConvertNotchIndexToZoomLevel(int zoomNotchIndex);

        protected void HandleScopeInAndOut(SecretInput input, Settings settings)
        {
            var prev = IsScoped;
            // Hold mode follows the button state each frame. Otherwise each fresh press toggles
            // the scope.
            if (settings.CameraMode == CameraMode.HoldRightClickToOpen)
            {
                IsScoped = input.IsActionPressed(StringNameCache.SecondaryAction);
            }
            else if (input.IsActionJustPressed(StringNameCache.SecondaryAction))
            {
                IsScoped = !IsScoped;
            }

            // Opening the scope resets to notch 1 unless the item's remember setting is on.
            if (IsScoped && !prev && !ShouldRememberScope(settings))
            {
                TargetZoomNotchIndex = 1;
            }
        }

        protected abstract bool ShouldRememberScope(Settings settings);

        public override bool ShouldShowOverlay()
        {
            return IsScoped;
        }

        /// <summary>
        /// Shows level + 1 with one decimal; a camera at notch 1 (0.5) shows "1.5".
        /// </summary>
        public string DisplayedZoomLevel()
        {
            return $"{TargetZoomLevel + 1:F1}";
        }
    }
}
