// Stand-in for the Godot engine's C# API: Vector2I, an integer 2D vector.
using System;

namespace Godot;

public partial struct Vector2I : IEquatable<Vector2I>
{
    public int X;
    public int Y;

    public Vector2I(int x, int y)
    {
        X = x;
        Y = y;
    }

    public static Vector2I Zero => new(0, 0);

    public static Vector2I operator +(Vector2I a, Vector2I b) => new(a.X + b.X, a.Y + b.Y);
    public static Vector2I operator -(Vector2I a, Vector2I b) => new(a.X - b.X, a.Y - b.Y);
    public static Vector2I operator /(Vector2I v, int s) => new(v.X / s, v.Y / s);
    public static bool operator ==(Vector2I a, Vector2I b) => a.Equals(b);
    public static bool operator !=(Vector2I a, Vector2I b) => !a.Equals(b);

    public static implicit operator Vector2(Vector2I v) => new(v.X, v.Y);
    public static explicit operator Vector2I(Vector2 v) => new((int)v.X, (int)v.Y);

    public readonly bool Equals(Vector2I other) => X == other.X && Y == other.Y;
    public override readonly bool Equals(object obj) => obj is Vector2I other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(X, Y);
    public override readonly string ToString() => $"({X}, {Y})";
}
