// Stand-in for the Godot engine's C# API: collision shapes and physics materials (sizes are kept; no physics runs).
namespace Godot;

public partial class Shape3D : Resource
{
}

public partial class BoxShape3D : Shape3D
{
    public Vector3 Size { get; set; } = Vector3.One;
}

public partial class CylinderShape3D : Shape3D
{
    public float Height { get; set; } = 2f;

    public float Radius { get; set; } = 0.5f;
}

public partial class SphereShape3D : Shape3D
{
    public float Radius { get; set; } = 0.5f;
}

public partial class CapsuleShape3D : Shape3D
{
    public float Height { get; set; } = 2f;

    public float Radius { get; set; } = 0.5f;
}

/// <summary>A triangle soup: every three vertices make a face.</summary>
public partial class ConcavePolygonShape3D : Shape3D
{
    private Vector3[] _faces = System.Array.Empty<Vector3>();

    public Vector3[] GetFaces() => (Vector3[])_faces.Clone();
}

public partial class PhysicsMaterial : Resource
{
}
