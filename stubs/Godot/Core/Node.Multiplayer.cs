// Stand-in for the Godot engine's C# API: Node's multiplayer side (authority, Rpc, RpcId).
using System.Reflection;

namespace Godot;

public partial class Node
{
    private int _multiplayerAuthority = 1;

    public MultiplayerApi Multiplayer => GetTree()?.GetMultiplayer()!;

    public void SetMultiplayerAuthority(int id, bool recursive = true)
    {
        _multiplayerAuthority = id;
        if (recursive)
        {
            foreach (Node child in _children)
                child.SetMultiplayerAuthority(id, true);
        }
    }

    public int GetMultiplayerAuthority() => _multiplayerAuthority;

    public bool IsMultiplayerAuthority() => IsInsideTree() && Multiplayer.GetUniqueId() == _multiplayerAuthority;

    /// <summary>
    /// For both Rpc and RpcId, outside a tree this stub returns Unconfigured with no message, where
    /// Godot also prints an error.
    /// </summary>
    public Error Rpc(StringName method, params Variant[] args) =>
        IsInsideTree() ? Multiplayer.SendRpc(this, 0, method, args) : Error.Unconfigured;

    public Error RpcId(long peerId, StringName method, params Variant[] args) =>
        IsInsideTree() ? Multiplayer.SendRpc(this, (int)peerId, method, args) : Error.Unconfigured;

    /// <summary>The [Rpc] method of that name (C# name, or snake_case turned into PascalCase).</summary>
    internal (MethodInfo? Info, RpcAttribute? Config) FindRpc(string method, int argCount)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        foreach (string name in new[] { method, ToPascalCase(method) })
        {
            MethodInfo? found = GetType().GetMethods(flags)
                .Where(m => m.Name == name && m.GetCustomAttribute<RpcAttribute>() != null)
                .OrderBy(m => Math.Abs(m.GetParameters().Length - argCount))
                .FirstOrDefault();
            if (found != null)
                return (found, found.GetCustomAttribute<RpcAttribute>());
        }
        return (null, null);
    }
}
