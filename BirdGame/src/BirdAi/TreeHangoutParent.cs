/*
 * Sets up a tree scene that does no per-frame work. It can optionally strip out its trunk perch
 * areas when the scene loads, so birds only use its other perch areas.
 */
using Godot;
using BirdGame.Birds;
using WelteVikGodot.Core;
namespace BirdGame.BirdAi;

/// <summary>
/// Godot node with some utility functions for trees in the base game.
/// </summary>
public partial class TreeHangoutParent : Node3D
{
    [Export] private bool _preventPerchingOnTrunk = false;

    public override void _Ready()
    {
        // The node does no work per frame, so both process callbacks are turned off.
        SetProcess(false);
        SetPhysicsProcess(false);

        if (_preventPerchingOnTrunk)
        {
            var descendants = this.GetAllDescendants(false);
            foreach (var child in descendants)
            {
                if (child is BirdGame.Birds.HangoutArea area)
                {
                    if (area._perchPointType == WelteVik.Generated.PerchPointTypeEnum.Trunk)
                    {
                        // QueueFree deletes the area at the end of the frame, which is safe while
                        // the descendant list is still being iterated.
                        area.QueueFree();
                    }
                }
            }
        }
    }
}
