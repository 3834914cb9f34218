// Stand-in for the Godot engine's C# API: Transform3D, a basis and an origin.
using System;

namespace Godot;

public partial struct Transform3D : IEquatable<Transform3D>
{
    public Basis Basis;
    public Vector3 Origin;

    public Transform3D(Basis basis, Vector3 origin)
    {
        Basis = basis;
        Origin = origin;
    }

    public readonly Transform3D AffineInverse()
    {
        Basis inverse = Basis.Inverse();
        return new Transform3D(inverse, inverse * -Origin);
    }

    /// <summary>Scale and origin interpolated linearly, rotation spherically.</summary>
    public readonly Transform3D InterpolateWith(Transform3D transform, float weight)
    {
        Vector3 scale = Basis.Scale.Lerp(transform.Basis.Scale, weight);
        Quaternion rotation = Basis.GetRotationQuaternion().Slerp(transform.Basis.GetRotationQuaternion(), weight).Normalized();
        return new Transform3D(new Basis(rotation) * Basis.FromScale(scale), Origin.Lerp(transform.Origin, weight));
    }

    public readonly Transform3D LookingAt(Vector3 target, Vector3? up = null, bool useModelFront = false) =>
        new(Basis.LookingAt(target - Origin, up, useModelFront), Origin);

    public readonly Transform3D Orthonormalized() => new(Basis.Orthonormalized(), Origin);

    public static Transform3D operator *(Transform3D a, Transform3D b) => new(a.Basis * b.Basis, a * b.Origin);
    public static Vector3 operator *(Transform3D t, Vector3 v) => t.Basis * v + t.Origin;

    public readonly bool Equals(Transform3D other) => Basis == other.Basis && Origin == other.Origin;
    public override readonly bool Equals(object obj) => obj is Transform3D other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(Basis, Origin);
    public override readonly string ToString() => $"[X: {Basis.X}, Y: {Basis.Y}, Z: {Basis.Z}, O: {Origin}]";
}
