/*
 * Returns the State of the WorldStateOwner found for a node. If none is found, it logs an error
 * and builds a WorldState named "FALLBACK" over a new GameCoreState, so callers always get a
 * value.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public class ParentWorldOwner : CachedAncestor<WorldStateOwner>
{
    public WorldState State(Node node)
    {
        var worldOwner = GetOrNull(node);

        if (worldOwner is { })
        {
            return worldOwner.State;
        }

        LocalClient.Error("Generated a WorldState because we could not find one");

        return new WorldState(new GameCoreState(), "FALLBACK");
    }
}
