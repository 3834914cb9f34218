/*
 * Hangout where a joining bird is sent to wander by this hangout's id; it never reports full, so
 * any number of birds may join.
 */
using Godot;

using BirdGame.Core;
using BirdGameData.Core;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Birds;

/// <summary>
/// The hangout type for spots designated for birds to wander.
/// </summary>
public class WanderZone : Hangout {
  /// <summary>
  /// The base constructor takes the position before the descriptor.
  /// </summary>
  public WanderZone(
      uint id,
      PerchPointDescriptor perchDescriptor,
      Vector3 canonicalPosition)
      : base(id, canonicalPosition, perchDescriptor) {}

  public override void HostJoin(WorldState state, int birdId) {
    state.HostSendBirdToWander(birdId, Id);
  }

  public override bool IsFull(WorldState state) => false;
}
