// Enums of the game (BirdGame.Birds, BirdGame.Player) that 002's configs must name too:
// BirdSpecies.BirdIdleAnimation, ItemType.EquipAnimation and ItemType.UseAnimation are read by
// BirdVisuals, the BirdAction* classes and PlayerArms. 002 cannot see 001, so they live here.

namespace BirdGame.Birds
{
    /// <summary>
    /// The idle motion a species plays while standing (BirdVisuals.GenerateIdleAnimation).
    /// </summary>
    public enum BirdIdleAnimationType
    {
        /// <summary>
        /// Turns left and right; the body itself stays still.
        /// </summary>
        LeftAndRight,
        /// <summary>
        /// Bobs the body forward and down.
        /// </summary>
        Front,
        /// <summary>
        /// Moves only the head.
        /// </summary>
        Head,
        /// <summary>
        /// Bounces in place; such birds get no extra hop while moving on the ground.
        /// </summary>
        Bounce
    }
}

namespace BirdGame.Player
{
    /// <summary>
    /// How the arms bring an item out when it is equipped (PlayerArms).
    /// </summary>
    public enum ItemEquipAnimation
    {
        /// <summary>
        /// Floats up into the hand and settles.
        /// </summary>
        Default,
        /// <summary>
        /// Also lifts the hand and flicks the item, as if pulling a trigger.
        /// </summary>
        GiveToPlayerWithLiftAndTrigger
    }

    /// <summary>
    /// How the arms show an item being used (PlayerArms.AnimateUseItem).
    /// </summary>
    public enum ItemUseAnimation
    {
        /// <summary>
        /// No use animation.
        /// </summary>
        None,
        /// <summary>
        /// Raised above the head, e.g. a warp totem or a bell.
        /// </summary>
        RaiseAboveHead,
        /// <summary>
        /// Brought to the mouth, where it bursts, e.g. a whistle.
        /// </summary>
        ExplodeInMouth
    }
}
