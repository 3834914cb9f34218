using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public static class Global
{
	/// <summary>
	/// Random number generator for effects that don't matter and needn't be deterministic.
	/// </summary>
	public static readonly NoiseBasedRng DirtyRandom = new(ExNoise.EpochTimeSeedMillis());
	
	/// <summary>
	/// Random number generator for effects that are persisted in the save.
	/// </summary>
	public static readonly NoiseBasedRng CleanRandom = new(ExNoise.EpochTimeSeedMillis());
}
