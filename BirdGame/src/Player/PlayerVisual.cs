using Godot;

namespace BirdGame.Player;

public partial class PlayerVisual : Node3D
{
}
