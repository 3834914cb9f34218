// Stand-in for the Godot engine's C# API: Path3D.
namespace Godot;

public partial class Path3D : Node3D
{
}
