/*
 * Registers itself with its World ancestor on entering the tree and exposes its global Y rotation
 * as facing.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class PlayerSpawnPoint : Node3D
{
    private readonly CachedAncestor<World> _world = new();

    public float FacingRotation => GlobalRotation.Y;

    public override void _EnterTree()
    {
        _world.GetOrNull(this)?.AddPlayerSpawnPoint(this);
    }
}
