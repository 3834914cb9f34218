// Stand-in for the Godot engine's C# API: visual 3D nodes (nothing is drawn).
namespace Godot;

public partial class VisualInstance3D : Node3D
{
}

public partial class GeometryInstance3D : VisualInstance3D
{
}

public partial class MeshInstance3D : GeometryInstance3D
{
}

public partial class SpriteBase3D : GeometryInstance3D
{
}

public partial class Sprite3D : SpriteBase3D
{
}

public partial class Label3D : GeometryInstance3D
{
}

public partial class GpuParticles3D : GeometryInstance3D
{
}
