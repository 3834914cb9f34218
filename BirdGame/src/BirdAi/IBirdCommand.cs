/*
 * Defines command contracts that run against a WorldState. Bird commands name a bird id and a
 * command type. World commands add a flag for running for everyone. Each command exposes a
 * NoiseBasedRng.
 */
using System;
using BirdGame.Core;
using WelteVikCore.Core;

namespace BirdGame.BirdAi;

public interface IBirdCommand
{
	int GetBirdId();
	NoiseBasedRng Random();

	BirdCommandType CommandType();
	void Execute(WorldState state);
}

public enum WorldCommandType
{
	BlowWhistle,
	ThrowBirdSeed,
	OpenGateCommand,
	SpawnPlayerParticles,
	PlayOneOffSound,
	SpawnNextShinyBird
}

public interface IWorldCommand
{
	WorldCommandType CommandType();
	void Execute(WorldState state);
	NoiseBasedRng Random();
	bool ShouldExecuteForEveryone();
}
