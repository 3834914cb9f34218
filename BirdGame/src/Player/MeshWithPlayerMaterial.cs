using Godot;

namespace BirdGame.Player;

/// <summary>
/// A mesh of the player's model that wears one of the player's colours; PlayerController gives
/// each such mesh the body or arm material.
/// </summary>
public partial class MeshWithPlayerMaterial : MeshInstance3D
{
    [Export] public PlayerBodyPart PlayerBodyPart { get; set; }
}
