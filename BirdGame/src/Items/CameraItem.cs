/*
 * Camera item: a scoped item whose notch count grows with the CameraMoreNotches upgrade and whose
 * primary action snaps photos. The zoom mapping and the photo logic are static so that
 * SelfieStickItem can reuse them with its own state.
 */
using System;
using BirdGame.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Items
{
    public class CameraItem : ClientItemWithScope
    {
        public const int BaseZoomNotches = 6;
        private bool _hasScopedForOneFrame;
        private readonly AchievementIncrementor _achievementIncrementor = new AchievementIncrementor();

        public CameraItem()
            : base(new CachedPackedScene<ItemOverlay>("res://Scenes/UI/CameraUI.tscn"),
                new ItemId(ItemTypeEnum.camera))
        {
        }

        protected override int NumberOfZoomIncrements(Inventory inventory)
        {
            return BaseZoomNotches + inventory.GetUpgradeLevel(EquipmentUpgradeEnum.CameraMoreNotches);
        }

        protected override float ConvertNotchIndexToZoomLevel(int zoomNotchIndex)
        {
            return StaticConvertNotchToZoomLevel(zoomNotchIndex);
        }

        /// <summary>
        /// The first six notches add 0.5 each and every notch beyond them adds 2. For example,
        /// notch 4 gives 2.0, while notch 8 gives 3 + 2·2 = 7.0.
        /// </summary>
        public static float StaticConvertNotchToZoomLevel(int zoomNotchIndex)
        {
            var firstHalf = MathF.Min(zoomNotchIndex, BaseZoomNotches) / 2f;
            if (zoomNotchIndex <= BaseZoomNotches)
            {
                return firstHalf;
            }

            var secondHalf = zoomNotchIndex - BaseZoomNotches;
            return firstHalf + 2 * secondHalf;
        }

        protected override bool ShouldRememberScope(Settings settings)
        {
            return settings.RememberCameraScope;
        }

        public override void Process(float dt, SecretInput input, Settings settings, Inventory inventory, WorldState state, GameCoreState coreState)
        {
            HandleScopeInAndOut(input, settings);
            StaticProcess(coreState, input, _achievementIncrementor, IsScoped, ref _hasScopedForOneFrame);
        }

        /// <summary>
        /// hasScopedForOneFrame holds the previous frame's IsScoped, so a press on the same frame
        /// the scope opens takes no photo. The achievement counts a use only when CanTakePhoto
        /// passes against the film capacity. SnapPhoto is called on every qualifying press.
        /// </summary>
        public static void StaticProcess(GameCoreState coreState, SecretInput input, AchievementIncrementor achievementIncrementor, bool isScoped, ref bool hasScopedForOneFrame)
        {
            if (hasScopedForOneFrame && input.IsActionJustPressed(StringNameCache.PrimaryAction))
            {
                if (coreState.SerializedState.SaveFile.Film.CanTakePhoto(coreState.SerializedState.SaveFile.FilmCapacity()))
                {
                    achievementIncrementor.AddUsageForAchievement(coreState);
                }

                coreState.SerializedState.SaveFile.Film.SnapPhoto();
            }

            hasScopedForOneFrame = isScoped;
        }

        public override Godot.Texture2D SecondaryButtonTexture()
        {
            return null;
        }
    }
}
