using BirdGame.Core;
using WelteVikCore.Core;

namespace BirdGame.BirdAi;

/// <summary>
/// Asks the host to spawn the next shiny bird from its spawn bag now (the shiny bell).
/// </summary>
public struct SpawnNextShinyBirdCommand : IWorldCommand
{
    public WorldCommandType CommandType() => WorldCommandType.SpawnNextShinyBird;

    public bool ShouldExecuteForEveryone() => false;

    public void Execute(WorldState state)
    {
        state.HostSpawnNextShiny();
    }

    public NoiseBasedRng Random() => new(0);
}
