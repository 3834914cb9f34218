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

    public readonly Vector2 GetCenter() => Position + Size * 0.5f;
    public readonly bool HasArea() => Size.X > 0f && Size.Y > 0f;

    public readonly Rect2 Grow(float by) => new(Position - new Vector2(by, by), Size + new Vector2(by, by) * 2f);

    public readonly Rect2 GrowIndividual(float left, float top, float right, float bottom) =>
        new(Position - new Vector2(left, top), Size + new Vector2(left + right, top + bottom));

    public readonly bool HasPoint(Vector2 point) =>
        point.X >= Position.X && point.Y >= Position.Y && point.X < Position.X + Size.X && point.Y < Position.Y + Size.Y;

    public readonly bool Equals(Rect2 other) => Position == other.Position && Size == other.Size;
    public override readonly bool Equals(object obj) => obj is Rect2 other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(Position, Size);
    public override readonly string ToString() => $"[P: {Position}, S: {Size}]";
}
