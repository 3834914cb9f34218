// Stand-in for the Godot engine's C# API: Basis, a 3x3 matrix held as three column vectors.
using System;

namespace Godot;

public partial struct Basis : IEquatable<Basis>
{
    /// <summary>The columns: the local X, Y and Z axes.</summary>
    public Vector3 X;
    public Vector3 Y;
    public Vector3 Z;

    public Basis(Vector3 column0, Vector3 column1, Vector3 column2)
    {
        X = column0;
        Y = column1;
        Z = column2;
    }

    public Basis(Quaternion quaternion)
    {
        float s = 2f / quaternion.LengthSquared();
        float xs = quaternion.X * s, ys = quaternion.Y * s, zs = quaternion.Z * s;
        float wx = quaternion.W * xs, wy = quaternion.W * ys, wz = quaternion.W * zs;
        float xx = quaternion.X * xs, xy = quaternion.X * ys, xz = quaternion.X * zs;
        float yy = quaternion.Y * ys, yz = quaternion.Y * zs, zz = quaternion.Z * zs;
        X = new Vector3(1f - (yy + zz), xy + wz, xz - wy);
        Y = new Vector3(xy - wz, 1f - (xx + zz), yz + wx);
        Z = new Vector3(xz + wy, yz - wx, 1f - (xx + yy));
    }

    public Basis(Vector3 axis, float angle) : this(new Quaternion(axis.Normalized(), angle))
    {
    }

    /// <summary>The element in row <paramref name="row"/>, column <paramref name="column"/>.</summary>
    private readonly float At(int row, int column) => column switch { 0 => X[row], 1 => Y[row], _ => Z[row] };

    /// <summary>The length of each axis, negative when the basis is flipped.</summary>
    public readonly Vector3 Scale
    {
        get
        {
            float sign = MathF.Sign(Determinant());
            return new Vector3(X.Length(), Y.Length(), Z.Length()) * (sign == 0 ? 1 : sign);
        }
    }

    public static Basis FromEuler(Vector3 euler)
    {
        var rx = new Basis(new Vector3(1, 0, 0), euler.X);
        var ry = new Basis(new Vector3(0, 1, 0), euler.Y);
        var rz = new Basis(new Vector3(0, 0, 1), euler.Z);
        return ry * rx * rz;
    }

    public static Basis FromScale(Vector3 scale) => new(new Vector3(scale.X, 0, 0), new Vector3(0, scale.Y, 0), new Vector3(0, 0, scale.Z));

    /// <summary>A rotation whose -Z (or +Z with <paramref name="useModelFront"/>) looks toward <paramref name="target"/>.</summary>
    public static Basis LookingAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
    {
        Vector3 upVector = up ?? Vector3.Up;
        Vector3 column2 = target.Normalized();
        if (!useModelFront)
            column2 = -column2;
        Vector3 column0 = upVector.Cross(column2).Normalized();
        Vector3 column1 = column2.Cross(column0);
        return new Basis(column0, column1, column2);
    }

    public readonly float Determinant() => X.Dot(Y.Cross(Z));

    public readonly Basis Inverse()
    {
        // A zero determinant is not checked, so the divisions give infinities or NaN, where
        // Godot's C# Basis throws InvalidOperationException.
        float det = Determinant();
        Vector3 r0 = Y.Cross(Z) / det;
        Vector3 r1 = Z.Cross(X) / det;
        Vector3 r2 = X.Cross(Y) / det;
        // r0..r2 are the rows of the inverse.
        return new Basis(new Vector3(r0.X, r1.X, r2.X), new Vector3(r0.Y, r1.Y, r2.Y), new Vector3(r0.Z, r1.Z, r2.Z));
    }

    public readonly Basis Orthonormalized()
    {
        Vector3 x = X.Normalized();
        Vector3 y = (Y - x * x.Dot(Y)).Normalized();
        Vector3 z = (Z - x * x.Dot(Z) - y * y.Dot(Z)).Normalized();
        return new Basis(x, y, z);
    }

    public readonly Basis Scaled(Vector3 scale) => FromScale(scale) * this;

    public readonly Quaternion GetRotationQuaternion()
    {
        Basis m = Orthonormalized();
        if (m.Determinant() < 0)
            m = new Basis(-m.X, -m.Y, -m.Z);
        return m.GetQuaternion();
    }

    /// <summary>The quaternion of a pure rotation basis.</summary>
    public readonly Quaternion GetQuaternion()
    {
        float trace = At(0, 0) + At(1, 1) + At(2, 2);
        Span<float> temp = stackalloc float[4];
        if (trace > 0f)
        {
            float s = MathF.Sqrt(trace + 1f);
            temp[3] = s * 0.5f;
            s = 0.5f / s;
            temp[0] = (At(2, 1) - At(1, 2)) * s;
            temp[1] = (At(0, 2) - At(2, 0)) * s;
            temp[2] = (At(1, 0) - At(0, 1)) * s;
        }
        else
        {
            int i = At(0, 0) < At(1, 1) ? (At(1, 1) < At(2, 2) ? 2 : 1) : (At(0, 0) < At(2, 2) ? 2 : 0);
            int j = (i + 1) % 3;
            int k = (i + 2) % 3;
            float s = MathF.Sqrt(At(i, i) - At(j, j) - At(k, k) + 1f);
            temp[i] = s * 0.5f;
            s = 0.5f / s;
            temp[3] = (At(k, j) - At(j, k)) * s;
            temp[j] = (At(j, i) + At(i, j)) * s;
            temp[k] = (At(k, i) + At(i, k)) * s;
        }
        return new Quaternion(temp[0], temp[1], temp[2], temp[3]);
    }

    /// <summary>Euler angles in YXZ order (Godot's default), of a pure rotation basis.</summary>
    public readonly Vector3 GetEuler()
    {
        Vector3 euler;
        float m12 = At(1, 2);
        if (m12 < 1f - Mathf.Epsilon)
        {
            if (m12 > -(1f - Mathf.Epsilon))
            {
                if (At(1, 0) == 0f && At(0, 1) == 0f && At(0, 2) == 0f && At(2, 0) == 0f && At(0, 0) == 1f)
                {
                    euler = new Vector3(MathF.Atan2(-m12, At(1, 1)), 0f, 0f);
                }
                else
                {
                    euler = new Vector3(MathF.Asin(-m12), MathF.Atan2(At(0, 2), At(2, 2)), MathF.Atan2(At(1, 0), At(1, 1)));
                }
            }
            else
            {
                euler = new Vector3(Mathf.Pi * 0.5f, MathF.Atan2(At(0, 1), At(0, 0)), 0f);
            }
        }
        else
        {
            euler = new Vector3(-Mathf.Pi * 0.5f, -MathF.Atan2(At(0, 1), At(0, 0)), 0f);
        }
        return euler;
    }

    public static Basis operator *(Basis a, Basis b) => new(a * b.X, a * b.Y, a * b.Z);
    public static Vector3 operator *(Basis b, Vector3 v) => b.X * v.X + b.Y * v.Y + b.Z * v.Z;
    public static bool operator ==(Basis a, Basis b) => a.Equals(b);
    public static bool operator !=(Basis a, Basis b) => !a.Equals(b);

    public readonly bool Equals(Basis other) => X == other.X && Y == other.Y && Z == other.Z;
    public override readonly bool Equals(object obj) => obj is Basis other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
    public override readonly string ToString() => $"[X: {X}, Y: {Y}, Z: {Z}]";
}
