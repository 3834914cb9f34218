/*
 * Selfie stick: a scoped item that reuses the camera's overlay scene, notch count, zoom mapping,
 * remember setting and photo logic. It keeps its own frame flag and achievement queue, so its uses
 * are counted apart from the camera's.
 */
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Items
{
    public class SelfieStickItem : ClientItemWithScope
    {
        private bool _hasScopedForOneFrame;
        private readonly AchievementIncrementor _achievementIncrementor = new AchievementIncrementor();

        public SelfieStickItem()
            : base(new CachedPackedScene<ItemOverlay>("res://Scenes/UI/CameraUI.tscn"),
                new ItemId(ItemTypeEnum.selfieStick))
        {
        }

        public override void Process(float dt, SecretInput input, Settings settings,
            Inventory inventory, WorldState state, GameCoreState coreState)
        {
            HandleScopeInAndOut(input, settings);
            // The scope state must be updated before StaticProcess reads IsScoped for next frame's
            // flag.
            CameraItem.StaticProcess(coreState, input, _achievementIncrementor, IsScoped, ref _hasScopedForOneFrame);
        }

        protected override int NumberOfZoomIncrements(Inventory inventory)
        {
            // Same count as the camera, so the CameraMoreNotches upgrade applies here too.
            return CameraItem.BaseZoomNotches + inventory.GetUpgradeLevel(EquipmentUpgradeEnum.CameraMoreNotches);
        }

        protected override float ConvertNotchIndexToZoomLevel(int zoomNotchIndex)
        {
            return CameraItem.StaticConvertNotchToZoomLevel(zoomNotchIndex);
        }

        protected override bool ShouldRememberScope(Settings settings)
        {
            return settings.RememberCameraScope;
        }

        public override Texture2D SecondaryButtonTexture()
        {
            return null;
        }
    }
}
