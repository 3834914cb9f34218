// Stand-in for the Godot engine's C# API: Path3D, a node holding a Curve3D in its local space.
namespace Godot;

public partial class Path3D : Node3D
{
    public Curve3D Curve { get; set; } = new();
}
