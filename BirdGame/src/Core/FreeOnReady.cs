/*
 * Queues this node for deletion once it becomes ready, so it is freed at the end of that frame.
 */
using Godot;

namespace BirdGame.Core;

public partial class FreeOnReady : Node
{
    public override void _Ready()
    {
        base.QueueFree();
    }
}
