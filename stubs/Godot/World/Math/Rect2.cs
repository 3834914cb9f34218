// Stand-in for the Godot engine's C# API: Rect2, an axis-aligned 2D rectangle.
using System;

namespace Godot;

public partial struct Rect2 : IEquatable<Rect2>
{
    public Vector2 Position;
    public Vector2 Size;

    public Rect2(Vector2 position, Vector2 size)
    {
        Position = position;
        Size = size;
    }

    public Rect2(float x, float y, float width, float height)
    {
        Position = new Vector2(x, y);
        Size = new Vector2(width, height);
    }

    public Vector2 End
    {
        readonly get => Position + Size;
        set => Size = value - Position;
    }

    public readonly float Area => Size.X * Size.Y;

    public readonly Vector2 GetCenter() => Position + Size * 0.5f;
    public readonly bool HasArea() => Size.X > 0f && Size.Y > 0f;

    public readonly Rect2 Abs() => new(End.Min(Position), Size.Abs());

    public readonly Rect2 Grow(float by) => new(Position - new Vector2(by, by), Size + new Vector2(by, by) * 2f);

    public readonly Rect2 GrowIndividual(float left, float top, float right, float bottom) =>
        new(Position - new Vector2(left, top), Size + new Vector2(left + right, top + bottom));

    public readonly Rect2 Expand(Vector2 to)
    {
        Vector2 begin = Position.Min(to);
        Vector2 end = End.Max(to);
        return new Rect2(begin, end - begin);
    }

    public readonly bool HasPoint(Vector2 point) =>
        point.X >= Position.X && point.Y >= Position.Y && point.X < Position.X + Size.X && point.Y < Position.Y + Size.Y;

    public readonly bool Intersects(Rect2 b, bool includeBorders = false)
    {
        if (includeBorders)
            return Position.X <= b.End.X && End.X >= b.Position.X && Position.Y <= b.End.Y && End.Y >= b.Position.Y;
        return Position.X < b.End.X && End.X > b.Position.X && Position.Y < b.End.Y && End.Y > b.Position.Y;
    }

    public readonly bool Encloses(Rect2 b) =>
        b.Position.X >= Position.X && b.Position.Y >= Position.Y && b.End.X <= End.X && b.End.Y <= End.Y;

    public static bool operator ==(Rect2 a, Rect2 b) => a.Equals(b);
    public static bool operator !=(Rect2 a, Rect2 b) => !a.Equals(b);

    public readonly bool Equals(Rect2 other) => Position == other.Position && Size == other.Size;
    public override readonly bool Equals(object obj) => obj is Rect2 other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(Position, Size);
    public override readonly string ToString() => $"[P: {Position}, S: {Size}]";
}

public partial struct Vector2
{
    internal readonly Vector2 Min(Vector2 with) => new(MathF.Min(X, with.X), MathF.Min(Y, with.Y));
    internal readonly Vector2 Max(Vector2 with) => new(MathF.Max(X, with.X), MathF.Max(Y, with.Y));
}
