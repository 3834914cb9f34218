/*
 * Godot node that, on _Ready, turns each direct CollisionShape3D child into a WanderZone hangout
 * registered with the world's bird AI client, and on _ExitTree removes those hangouts by their
 * recorded ids. Each zone gets a sampling function for the top of its collider and a child
 * HangoutArea holding a new shape node that shares the collider's shape resource, so the area can
 * be traced back to its zone.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;

using BirdGame.BirdAi;
using BirdGame.Core;
using BirdGameData.Core;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Birds;

/// <summary>
/// Attach this in the Godot inspector onto an Area3D that has a collision shape as a direct child. It turns the area
/// into a hangout.
/// </summary>
public partial class WanderZoneOwner : Area3D {
  /// <summary>
  /// Holds only ids of registered zones, so _ExitTree removes exactly what _Ready added.
  /// </summary>
  private readonly List<uint> _ids = new();
  private readonly ParentWorldOwner _parentWorld = new();

  private bool _needsToInitialize = false;

  [Export]
  private PerchPointTypeEnum _perchPointType;

  [Export]
  private WanderType _wanderType;

  private WorldState State => _parentWorld.State(this);

  public override void _Ready() {
    foreach (CollisionShape3D collisionShape in GetChildren(false).OfType<CollisionShape3D>()) {
      // The id comes from the collision shape's node path.
      uint id = GameConstants.GenerateHangoutIdFromNodePath(collisionShape);

      // An unset perch type falls back to the wildcard descriptor.
      WanderZone zone = new(id, _perchPointType.Read()?.Descriptor() ?? PerchPointDescriptor.Wildcard,
          collisionShape.GlobalPosition);

      Shape3D shape = collisionShape.GetShape();
      var sampleFunction = GameConstants.GetSampleFunctionForTopOfCollider(collisionShape);
      // Unsupported shapes are logged and skipped, so no hangout exists for them.
      if (sampleFunction == null) {
        LocalClient.Error($"Unsupported wander zone shape {zone.Id} {shape.GetType().Name}");
        continue;
      }

      zone.SetSampleFunction(sampleFunction);

      HangoutArea hangoutArea = new();
      CollisionShape3D regularizedShape = new() { Shape = shape };
      hangoutArea.AddChild(regularizedShape);
      collisionShape.AddChild(hangoutArea);
      regularizedShape.DebugColor = Colors.DarkCyan;
      regularizedShape.DebugFill = true;
      // Deferred to idle time, after the new node is in the tree, so the copy matches the original
      // shape's rotation.
      regularizedShape.SetDeferred(Node3D.PropertyName.GlobalBasis, collisionShape.GlobalBasis);
      hangoutArea.SetHangout(zone);

      State.BirdAiClient.AddHangout(zone);
      _ids.Add(id);
    }
  }

  public override void _ExitTree() {
    foreach (uint id in _ids) {
      State.BirdAiClient.RemoveHangout(id);
    }
  }
}
