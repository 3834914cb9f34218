/*
 * On ready, registers this node's global position and Y rotation with the bird AI client as the
 * exported biome's warp point, then hides the marker.
 */
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Core
{
    public partial class BiomeWarpPoint : Node3D
    {
        [Export] private BiomeEnum _biome;
        private WorldState WorldState => _parentWorld.State(this);
        private readonly ParentWorldOwner _parentWorld = new();

        public override void _Ready()
        {
            WorldState.BirdAiClient.SetWarpPoint(_biome, new PositionAndFacingDirection(GlobalPosition, GlobalRotation.Y));
            Visible = false;
        }
    }
}
