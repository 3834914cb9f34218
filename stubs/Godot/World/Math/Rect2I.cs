// Stand-in for the Godot engine's C# API: Rect2I, an integer rectangle.
using System;

namespace Godot;

public partial struct Rect2I : IEquatable<Rect2I>
{
    public Vector2I Position;
    public Vector2I Size;

    public Rect2I(Vector2I position, Vector2I size)
    {
        Position = position;
        Size = size;
    }

    public Rect2I(int x, int y, int width, int height)
    {
        Position = new Vector2I(x, y);
        Size = new Vector2I(width, height);
    }

    public Vector2I End
    {
        readonly get => Position + Size;
        set => Size = value - Position;
    }

    public readonly bool HasArea() => Size.X > 0 && Size.Y > 0;

    public readonly bool Equals(Rect2I other) => Position == other.Position && Size == other.Size;
    public override readonly bool Equals(object obj) => obj is Rect2I other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(Position, Size);
    public override readonly string ToString() => $"[P: {Position}, S: {Size}]";
}
