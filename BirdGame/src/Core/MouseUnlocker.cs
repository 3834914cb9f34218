using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

/// <summary>
/// When this node is added to the scene tree, the mouse is unlocked.
/// When it is removed, the mouse is locked.
/// </summary>
public partial class MouseUnlocker : Node
{
    private readonly ParentCore _core = new();

    private GameCoreState CoreState => _core.State(this);

    /// <summary>
    /// Exiting locks the mouse even if another unlocker is still in the tree.
    /// </summary>
    public override void _EnterTree()
    {
        CoreState.MouseLock.FreeMouse();
    }

    public override void _ExitTree()
    {
        CoreState.MouseLock.LockMouse();
    }
}
