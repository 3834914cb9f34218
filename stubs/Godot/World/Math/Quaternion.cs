// Stand-in for the Godot engine's C# API: Quaternion (rotations).
using System;

namespace Godot;

public partial struct Quaternion : IEquatable<Quaternion>
{
    public float X;
    public float Y;
    public float Z;
    public float W;

    public Quaternion(float x, float y, float z, float w)
    {
        X = x;
        Y = y;
        Z = z;
        W = w;
    }

    public Quaternion(Vector3 axis, float angle)
    {
        // Godot throws in debug builds when the axis is not normalized. This stub takes any axis
        // and divides by its length; a zero axis gives all zeros.
        float d = axis.Length();
        if (d == 0f)
        {
            X = Y = Z = W = 0f;
            return;
        }
        float sinAngle = MathF.Sin(angle * 0.5f);
        float s = sinAngle / d;
        X = axis.X * s;
        Y = axis.Y * s;
        Z = axis.Z * s;
        W = MathF.Cos(angle * 0.5f);
    }

    public Quaternion(Basis basis)
    {
        this = basis.GetQuaternion();
    }

    public static Quaternion Identity => new(0, 0, 0, 1);

    /// <summary>From Euler angles in YXZ order (Godot's default).</summary>
    public static Quaternion FromEuler(Vector3 eulerYXZ)
    {
        float halfA1 = eulerYXZ.Y * 0.5f;
        float halfA2 = eulerYXZ.X * 0.5f;
        float halfA3 = eulerYXZ.Z * 0.5f;
        float cosA1 = MathF.Cos(halfA1), sinA1 = MathF.Sin(halfA1);
        float cosA2 = MathF.Cos(halfA2), sinA2 = MathF.Sin(halfA2);
        float cosA3 = MathF.Cos(halfA3), sinA3 = MathF.Sin(halfA3);
        return new Quaternion(
            sinA1 * cosA2 * sinA3 + cosA1 * sinA2 * cosA3,
            sinA1 * cosA2 * cosA3 - cosA1 * sinA2 * sinA3,
            -sinA1 * sinA2 * cosA3 + cosA1 * cosA2 * sinA3,
            sinA1 * sinA2 * sinA3 + cosA1 * cosA2 * cosA3);
    }

    public readonly float Length() => MathF.Sqrt(LengthSquared());
    public readonly float LengthSquared() => Dot(this);
    public readonly float Dot(Quaternion b) => X * b.X + Y * b.Y + Z * b.Z + W * b.W;
    public readonly Quaternion Normalized() => this / Length();
    public readonly Vector3 GetEuler() => new Basis(this).GetEuler();

    public readonly Quaternion Slerp(Quaternion to, float weight)
    {
        // Godot throws in debug builds when either quaternion is not normalized. This stub blends
        // whatever it is given.
        float cosom = Dot(to);
        Quaternion to1 = to;
        if (cosom < 0f)
        {
            cosom = -cosom;
            to1 = -to;
        }
        float scale0, scale1;
        if (1f - cosom > Mathf.Epsilon)
        {
            float omega = MathF.Acos(cosom);
            float sinom = MathF.Sin(omega);
            scale0 = MathF.Sin((1f - weight) * omega) / sinom;
            scale1 = MathF.Sin(weight * omega) / sinom;
        }
        else
        {
            scale0 = 1f - weight;
            scale1 = weight;
        }
        return new Quaternion(
            scale0 * X + scale1 * to1.X,
            scale0 * Y + scale1 * to1.Y,
            scale0 * Z + scale1 * to1.Z,
            scale0 * W + scale1 * to1.W);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
        a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
        a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
        a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

    public static Quaternion operator -(Quaternion q) => new(-q.X, -q.Y, -q.Z, -q.W);
    public static Quaternion operator /(Quaternion q, float s) => new(q.X / s, q.Y / s, q.Z / s, q.W / s);

    public readonly bool Equals(Quaternion other) => X == other.X && Y == other.Y && Z == other.Z && W == other.W;
    public override readonly bool Equals(object obj) => obj is Quaternion other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z, W);
    public override readonly string ToString() => $"({X}, {Y}, {Z}, {W})";
}
