/*
 * Unlocks a biome on every client, optionally without the unlock's normal fanfare.
 */
using Godot;
using BirdGame.Core;
using WelteVik.Generated;
using WelteVikCore.Core;

namespace BirdGame.BirdAi;

public struct OpenGateCommand : IWorldCommand
{
    public BiomeEnum Biome;
    public bool IsQuiet;
    public WorldCommandType CommandType()
    {
        return WorldCommandType.OpenGateCommand;
    }

    public bool ShouldExecuteForEveryone()
    {
        return true;
    }

    public void Execute(WorldState state)
    {
        state.Progression.LocalUnlockBiome(Biome, IsQuiet);
    }

    /// <summary>
    /// Returns a generator with a fixed seed because opening a gate uses no randomness.
    /// </summary>
    public NoiseBasedRng Random()
    {
        return new NoiseBasedRng(0);
    }
}
