/*
 * Shiny bell item: each fresh primary press plays the item animation. It then either plays an
 * error sound when none are left, or asks the bird AI to spawn the next shiny bird and spends one
 * bell.
 */
using BirdGame.BirdAi;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Items
{
    public class ShinyBellItem : ClientItem
    {
        public ShinyBellItem() : base(null,
            new ItemId(ItemTypeEnum.ShinyBell))
        {
        }

        public override void Process(float dt, SecretInput input, Settings settings,
            Inventory inventory, WorldState state, GameCoreState coreState)
        {
            if (input.IsActionJustPressed(StringNameCache.PrimaryAction))
            {
                // The animation plays before the stock check, so it also plays when the bell is
                // empty.
                state.LocalPlayerState.DoItemAnimation(this);
                
                if( inventory.GetConsumableQuantity(ItemId) <= 0)
                {
                    state.PlayErrorSound();
                    return;
                }
                state.BirdAiClient.ClientRequestCommand(new SpawnNextShinyBirdCommand());

                inventory.SpendQuantity(ItemId, 1);
            }
        }

        public override bool ShouldShowOverlay()
        {
            return false;
        }

        public override Godot.Texture2D SecondaryButtonTexture()
        {
            return null;
        }
    }
}
