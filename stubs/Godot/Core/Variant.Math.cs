// Stand-in for the Godot engine's C# API: Variant conversions to and from the math types and Rid.
namespace Godot;

public partial struct Variant
{
    public static implicit operator Variant(Vector2 from) => new(from);
    public static explicit operator Vector2(Variant from) => from.As<Vector2>();
    public Vector2 AsVector2() => As<Vector2>();

    public static implicit operator Variant(Vector2I from) => new(from);
    public static explicit operator Vector2I(Variant from) => from.As<Vector2I>();
    public Vector2I AsVector2I() => As<Vector2I>();

    public static implicit operator Variant(Vector3 from) => new(from);
    public static explicit operator Vector3(Variant from) => from.As<Vector3>();
    public Vector3 AsVector3() => As<Vector3>();

    public static implicit operator Variant(Color from) => new(from);
    public static explicit operator Color(Variant from) => from.As<Color>();
    public Color AsColor() => As<Color>();

    public static implicit operator Variant(Rect2 from) => new(from);
    public static explicit operator Rect2(Variant from) => from.As<Rect2>();
    public Rect2 AsRect2() => As<Rect2>();

    public static implicit operator Variant(Rect2I from) => new(from);
    public static explicit operator Rect2I(Variant from) => from.As<Rect2I>();
    public Rect2I AsRect2I() => As<Rect2I>();

    public static implicit operator Variant(Quaternion from) => new(from);
    public static explicit operator Quaternion(Variant from) => from.As<Quaternion>();
    public Quaternion AsQuaternion() => As<Quaternion>();

    public static implicit operator Variant(Basis from) => new(from);
    public static explicit operator Basis(Variant from) => from.As<Basis>();
    public Basis AsBasis() => As<Basis>();

    public static implicit operator Variant(Transform3D from) => new(from);
    public static explicit operator Transform3D(Variant from) => from.As<Transform3D>();
    public Transform3D AsTransform3D() => As<Transform3D>();

    public static implicit operator Variant(Rid from) => new(from);
    public static explicit operator Rid(Variant from) => from.As<Rid>();
    public Rid AsRid() => As<Rid>();
}
