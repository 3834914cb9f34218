/*
 * Returns the State of the GameCore that GetOrNull finds for a node. If none is found, it logs an
 * error and returns a new, unshared GameCoreState.
 */
namespace BirdGame.Core;

using Godot;
using WelteVikGodot.Core;

public class ParentCore : CachedAncestor<GameCore>
{
    public GameCoreState State(Node node)
    {
        var core = GetOrNull(node);
        if (core is { })
        {
            return core.State;
        }

        LocalClient.Error("Generated new GameCoreState!");

        return new GameCoreState();
    }
}
