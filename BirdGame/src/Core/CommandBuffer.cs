using System.Collections.Generic;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

/// <summary>
/// Method calls sent from the host to a node on every peer. A call waits here until its target
/// node exists on this peer (for example a player that has not spawned yet), then runs.
/// </summary>
public class CommandBuffer
{
    private readonly List<(Node Root, Godot.Collections.Array Args)> _pending = new();

    /// <summary>
    /// Packs a call for sending: the target's path from the root, the method name, then its
    /// arguments.
    /// </summary>
    public static Godot.Collections.Array ConstructCommandArgs(Node root, Node target, string functionName, Variant[] args)
    {
        var packed = new Godot.Collections.Array { root.GetPathTo(target), functionName };
        foreach (var arg in args)
        {
            packed.Add(arg);
        }

        return packed;
    }

    public void Add(Node root, Godot.Collections.Array rawArgs)
    {
        _pending.Add((root, rawArgs));
    }

    /// <summary>
    /// Runs, in arrival order, every buffered call whose target can be found now.
    /// </summary>
    public void Poll()
    {
        for (var i = 0; i < _pending.Count; i++)
        {
            var (root, args) = _pending[i];
            // Calls for a root that is gone can never run.
            if (!root.IsValid())
            {
                _pending.RemoveAt(i--);
                continue;
            }

            var target = root.GetNodeOrNull(args[0].AsNodePath());
            if (target == null)
            {
                continue;
            }

            _pending.RemoveAt(i--);
            var callArgs = new Variant[args.Count - 2];
            for (var a = 0; a < callArgs.Length; a++)
            {
                callArgs[a] = args[a + 2];
            }

            target.Call(args[1].AsStringName(), callArgs);
        }
    }
}
