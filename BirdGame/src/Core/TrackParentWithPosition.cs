/*
 * Every frame, moves the Node3D ancestor resolved by CachedAncestor to the position from an
 * assignable provider, which defaults to the origin; nothing moves without such an ancestor.
 */
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Core;



public partial class TrackParentWithPosition : Node
{
    private readonly CachedAncestor<Node3D> _parentReference = new();
    private Vector3Provider _provider = new(Vector3.Zero);

    public void AssignTargetPosition(Vector3Provider vector3Provider)
    {
        _provider = vector3Provider;
        
    }

    public override void _Process(double delta)
    {
        if (_parentReference.GetOrNull(this) is { } parent)
        {
            parent.GlobalPosition = _provider.Value;
        }
    }
}
