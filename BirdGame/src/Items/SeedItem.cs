/*
 * Seed spreader item. Each fresh primary press, while stock lasts, throws one seed of its type
 * from the local player's face and spends one from the inventory. It has no overlay.
 */
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;
using WelteVik.Generated;
using WelteVikCore.Configuration;

namespace BirdGame.Items
{
    public class SeedItem : ClientItem
    {
        private readonly SeedType _seedType;

        public SeedItem(AnyConfigEnum seedType)
            : base(null, new ItemId(ItemTypeEnum.seedSpreader, seedType))
        {
            // The generic config enum is cast to SeedTypeEnum to look up the seed data.
            _seedType = ((SeedTypeEnum)seedType).ReadOrDefault();
        }

        public override void Process(float dt, SecretInput input, Settings settings, Inventory inventory,
            WorldState state, GameCoreState coreState)
        {
            // Stock is checked first, so with zero seeds the press does nothing: no throw, no
            // spend, no animation.
            if (input.IsActionJustPressed(StringNameCache.PrimaryAction) && inventory.GetConsumableQuantity(ItemId) > 0)
            {
                
                // The seed is identified by its Uid, not by the SeedType object.
                state.ClientThrowSeed(
                    state.LocalPlayerState.FacePosition,
                    state.LocalPlayerState.FacingDirection,
                    _seedType.Uid());
                inventory.SpendQuantity(ItemId, 1);
                state.LocalPlayerState.DoItemAnimation(this);
            }
        }

        public override bool ShouldShowOverlay()
        {
            return false;
        }

        public override Texture2D SecondaryButtonTexture()
        {
            return null;
        }
    }
}
