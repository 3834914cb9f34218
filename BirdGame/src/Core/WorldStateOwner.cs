/*
 * Lazily builds a WorldState from the parent core's state and this node's path; sealing
 * _PhysicsProcess stops subclasses from overriding it.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core
{
    public abstract partial class WorldStateOwner : Node
    {
        #region Godot Node
        public sealed override void _PhysicsProcess(double delta) { return; }
        #endregion

        WorldState _state;
        public WorldState State => _state ?? (_state = new WorldState(_core.State(this), GetPath()));

        readonly ParentCore _core = new ParentCore();
    }
}
