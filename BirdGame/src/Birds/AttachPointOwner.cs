/*
 * Turns a scene node into an attach-point hangout once it is ready. It builds a position provider,
 * wraps it in a hangout with a small sphere trigger area, and registers the hangout with the bird
 * AI client of the parent world's state. On leaving the tree it unregisters the hangout and
 * unhooks its handler. When a bird leaves, the PlayerController ancestor, if found, is told a bird
 * left its head.
 */
using BirdGame.Core;
using BirdGameData.Core;
using BirdGame.Player;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using ParentWorldOwner = BirdGame.Core.ParentWorldOwner;

namespace BirdGame.Birds;

public partial class AttachPointOwner : Node3D
{
    private readonly ParentWorldOwner _parentWorldOwner = new();
    private readonly Vector3Provider _positionProvider = new();
    private readonly CachedAncestor<PlayerController> _parentPlayer = new();
    
    private AttachPointHangout? _hangout;
    
    private WorldState State => _parentWorldOwner.State(this);

    [Export] private PerchPointTypeEnum _perchPointType;

    public override void _Ready()
    {
        // The provider caches the last known global position, so it still returns a value after
        // the node leaves the tree or is freed.
        Vector3 myPosition = GlobalPosition;
        _positionProvider.SetProvider(() =>
        {
            if (this.IsValidAndInsideTree())
            {
                myPosition = GlobalPosition;
            }

            return myPosition;
        });
        
        uint id = GameConstants.GenerateHangoutIdFromNodePath(this);
        HangoutArea hangoutArea = new();
        // Falls back to the wildcard descriptor when the exported type reads as null.
        _hangout = new AttachPointHangout(id, _positionProvider, _perchPointType.Read()?.Descriptor() ?? PerchPointDescriptor.Wildcard);
        hangoutArea.SetHangout(_hangout);

        CollisionShape3D colliderShape = new()
        {
            Shape = new SphereShape3D()
            {
                Radius = 0.1f
            }
        };
        
        hangoutArea.AddChild(colliderShape);
        AddChild(hangoutArea);
        colliderShape.DebugColor = Colors.DarkCyan;
        colliderShape.DebugFill = true;

        // Both children are reset to local zero after a deferred call, so the trigger sits on the
        // owner's origin.
        hangoutArea.SetDeferred(Node3D.PropertyName.Position, Vector3.Zero);
        colliderShape.SetDeferred(Node3D.PropertyName.Position, Vector3.Zero);

        State.BirdAiClient.AddHangout(_hangout);
        _hangout.HostBirdLeft += HostOnBirdLeft;
    }

    public override void _ExitTree()
    {
        // The hangout is null if _Ready never ran, in which case nothing was registered.
        if (_hangout != null)
        {
            State.BirdAiClient.RemoveHangout(_hangout.Id);
            _hangout.HostBirdLeft -= HostOnBirdLeft;
        }
    }

    private void HostOnBirdLeft()
    {
        _parentPlayer.GetOrNull(this)?.OnBirdLeftHead();
    }
}
