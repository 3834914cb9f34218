// Stand-in for the Godot engine's C# API: meshes (geometry is kept; nothing is drawn).
namespace Godot;

public partial class Mesh : Resource
{
    public enum PrimitiveType : long
    {
        Points = 0,
        Lines = 1,
        LineStrip = 2,
        Triangles = 3,
        TriangleStrip = 4,
    }

    public virtual int GetSurfaceCount() => 0;

    public virtual Material SurfaceGetMaterial(int surfIdx) => null;

    public virtual void SurfaceSetMaterial(int surfIdx, Material material)
    {
    }
}

/// <summary>A mesh built from vertex arrays, one entry per surface.</summary>
public partial class ArrayMesh : Mesh
{
    internal sealed class Surface
    {
        public PrimitiveType Primitive;
        public Vector3[] Vertices;
        public Vector3[] Normals;
        public Material Material;
    }

    private readonly List<Surface> _surfaces = new();

    internal void AddSurface(Surface surface) => _surfaces.Add(surface);

    public override int GetSurfaceCount() => _surfaces.Count;

    public override Material SurfaceGetMaterial(int surfIdx) => _surfaces[surfIdx].Material;

    public override void SurfaceSetMaterial(int surfIdx, Material material) => _surfaces[surfIdx].Material = material;
}

/// <summary>A mesh made from a few parameters; one surface.</summary>
public partial class PrimitiveMesh : Mesh
{
    public Material Material { get; set; }

    public override int GetSurfaceCount() => 1;

    public override Material SurfaceGetMaterial(int surfIdx) => Material;

    public override void SurfaceSetMaterial(int surfIdx, Material material) => Material = material;
}

public partial class BoxMesh : PrimitiveMesh
{
    public Vector3 Size { get; set; } = Vector3.One;
}

public partial class SphereMesh : PrimitiveMesh
{
    public float Radius { get; set; } = 0.5f;

    public float Height { get; set; } = 1f;
}

/// <summary>Collects vertices and commits them as an ArrayMesh surface.</summary>
public partial class SurfaceTool : RefCounted
{
    private Mesh.PrimitiveType _primitive;
    private readonly List<Vector3> _vertices = new();
    private List<Vector3> _normals;
    private Material _material;

    public void Begin(Mesh.PrimitiveType primitive)
    {
        _primitive = primitive;
        _vertices.Clear();
        _normals = null;
    }

    public void AddVertex(Vector3 vertex) => _vertices.Add(vertex);

    /// <summary>Flat normals, one per triangle, toward the side it winds clockwise from (Godot's front face).</summary>
    public void GenerateNormals(bool flip = false)
    {
        _normals = new List<Vector3>(_vertices.Count);
        for (int i = 0; i + 2 < _vertices.Count; i += 3)
        {
            Vector3 normal = (_vertices[i + 2] - _vertices[i]).Cross(_vertices[i + 1] - _vertices[i]).Normalized();
            if (flip)
                normal = -normal;
            _normals.Add(normal);
            _normals.Add(normal);
            _normals.Add(normal);
        }
        while (_normals.Count < _vertices.Count)
            _normals.Add(Vector3.Zero);
    }

    public ArrayMesh Commit(ArrayMesh existing = null)
    {
        ArrayMesh mesh = existing ?? new ArrayMesh();
        mesh.AddSurface(new ArrayMesh.Surface
        {
            Primitive = _primitive,
            Vertices = _vertices.ToArray(),
            Normals = _normals?.ToArray() ?? new Vector3[_vertices.Count],
            Material = _material,
        });
        return mesh;
    }
}
