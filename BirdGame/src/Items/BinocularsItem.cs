/*
 * Binoculars item: a scoped item with five fixed zoom notches and its own remember-scope setting.
 * It only toggles the scope and never takes photos. The overlay and notch clamping are handled by
 * ClientItemWithScope.
 */
using System;
using BirdGame.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Items
{
    public class BinocularsItem : ClientItemWithScope
    {
        public BinocularsItem()
            : base(new CachedPackedScene<ItemOverlay>("res://Scenes/UI/BinocularsUI.tscn"),
                new ItemId(ItemTypeEnum.binoculars))
        {
        }

        /// <summary>
        /// With clamping in ZoomOneNotch, this allows notch indices 0 through 4.
        /// </summary>
        protected override int NumberOfZoomIncrements(Inventory inventory)
        {
            return 4;
        }

        protected override float ConvertNotchIndexToZoomLevel(int zoomNotchIndex)
        {
            if (zoomNotchIndex == 0)
            {
                return 0;
            }

            // Notches 0..4 give 0, 1, 3, 7 and 15. DisplayedZoomLevel adds one, so they show as
            // 1.0, 2.0, 4.0, 8.0 and 16.0.
            return MathF.Pow(2, zoomNotchIndex) - 1;
        }

        protected override bool ShouldRememberScope(Settings settings)
        {
            return settings.RememberBinocularScope;
        }

        public override void Process(float dt, SecretInput input, Settings settings, Inventory inventory, WorldState state, GameCoreState coreState)
        {
            HandleScopeInAndOut(input, settings);
        }

        public override Godot.Texture2D SecondaryButtonTexture()
        {
            return null;
        }
    }
}
