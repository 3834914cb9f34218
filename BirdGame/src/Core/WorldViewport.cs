/*
 * When ready, registers itself and the 3D world of its child node "World" with its State.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core
{
    public partial class WorldViewport : ScreenSizeViewport
    {
        #region WelteVikNode
        public override void _Ready2() => State.SetWorldViewport(this, _world.Get(this).GetWorld3D());
        #endregion
        readonly CachedNode<World> _world = new CachedNode<World>("World");
    }
}
