/*
 * Placeholder item for an empty slot: no overlay, no actions, no secondary texture.
 */
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;

namespace BirdGame.Items
{
    public class EmptyClientItem : ClientItem
    {

        /// <summary>
        /// The null scene makes SpawnOverlayIfNotAlready clear the overlay root.
        /// </summary>
        public EmptyClientItem() : base(null, ItemId.Empty)
        {
        }

        public override void Process(
            float dt, 
            SecretInput input,
            Settings settings, 
            Inventory inventory,
            WorldState state, 
            GameCoreState coreState)
        {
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
