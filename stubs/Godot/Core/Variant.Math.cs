// Stand-in for the Godot engine's C# API: Variant conversions to and from the math types and Rid.
namespace Godot;

public partial struct Variant
{
    public static implicit operator Variant(Vector2 from) => new(from);

    public static implicit operator Variant(Vector2I from) => new(from);

    public static implicit operator Variant(Vector3 from) => new(from);
    public Vector3 AsVector3() => As<Vector3>();

    public static implicit operator Variant(Color from) => new(from);

    public static implicit operator Variant(Basis from) => new(from);
}
