// Stand-in for the Godot engine's C# API: NodePath, a path to a node ("a/b", "../c", "/root/x", "%Unique").
namespace Godot;

public sealed partial class NodePath : IEquatable<NodePath>
{
    private readonly string _path;

    public NodePath() => _path = "";

    public NodePath(string? path) => _path = path ?? "";

    public bool IsEmpty => _path.Length == 0;

    /// <summary>The node names of the path, without its property part (after ':').</summary>
    internal string[] Names
    {
        get
        {
            int colon = _path.IndexOf(':');
            string nodes = colon >= 0 ? _path[..colon] : _path;
            return nodes.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }
    }

    public static implicit operator NodePath(string from) => new(from);

    public static implicit operator string(NodePath? from) => from?._path;

    public static bool operator ==(NodePath? left, NodePath? right) =>
        left is null ? right is null : right is not null && left._path == right._path;

    public static bool operator !=(NodePath? left, NodePath? right) => !(left == right);

    public bool Equals(NodePath? other) => other is not null && other._path == _path;

    public override bool Equals(object? obj) => obj is NodePath other && Equals(other);

    public override int GetHashCode() => _path.GetHashCode();

    public override string ToString() => _path;
}
