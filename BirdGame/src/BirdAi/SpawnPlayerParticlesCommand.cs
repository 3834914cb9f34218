using BirdGame.Core;
using Godot;
using WelteVikCore.Core;

namespace BirdGame.BirdAi;

/// <summary>
/// Puffs a player's particles in the given colour at a position, on every peer (e.g. where a warp
/// totem takes the player from and to).
/// </summary>
public struct SpawnPlayerParticlesCommand : IWorldCommand
{
    public int PlayerId;
    public Vector3 Position;
    public Color Color;

    public WorldCommandType CommandType() => WorldCommandType.SpawnPlayerParticles;

    public bool ShouldExecuteForEveryone() => true;

    public void Execute(WorldState state)
    {
        state.BirdAiClient.SpawnPlayerParticles(Position, Color, PlayerId);
    }

    /// <summary>
    /// Execute draws no random numbers, so the seed is fixed at 0.
    /// </summary>
    public NoiseBasedRng Random() => new(0);
}
