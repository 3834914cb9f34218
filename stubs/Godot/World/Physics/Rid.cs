// Stand-in for the Godot engine's C# API: Rid, the id of an object held by a server.
namespace Godot;

public readonly partial struct Rid : IEquatable<Rid>
{
    private static ulong _last;

    private readonly ulong _id;

    private Rid(ulong id)
    {
        _id = id;
    }

    internal static Rid Make() => new(Interlocked.Increment(ref _last));

    public bool Equals(Rid other) => _id == other._id;

    public override bool Equals(object obj) => obj is Rid other && Equals(other);

    public override int GetHashCode() => _id.GetHashCode();

    public override string ToString() => $"RID({_id})";
}
