/*
 * Exposes the highlighted bird's description and global position, both read from bird.Description.
 */
using BirdGameData.Serialization;
using Godot;

namespace BirdGame.UI;

public partial class BinocularUi
{
    public readonly partial struct BirdHighlightSpot
    {
        public BirdDescription Description => bird.Description;
        public Vector3 GlobalPosition => bird.Description.BirdGlobalPosition;
    }
}
