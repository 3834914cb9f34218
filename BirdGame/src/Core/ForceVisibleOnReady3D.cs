/*
 * When the node becomes ready, sets its visibility to the exported flag, which defaults to
 * visible.
 */
using Godot;

namespace BirdGame.Core;

public partial class ForceVisibleOnReady3D : Node3D
{
    [Export] private bool _shouldBeVisible = true;

    public override void _Ready()
    {
        base.Visible = _shouldBeVisible;
    }
}
