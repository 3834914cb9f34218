/*
 * Carries the crouch and sprint flags together as one value.
 */
namespace BirdGame.Player;

public record struct MovementState(bool IsCrouched, bool IsSprinting);
