using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;

namespace BirdGameData.Core;

/// <summary>
/// Defines a bird stat with some variance baked into it.
/// </summary>
/// <param name="Base">The base value required for the calculation</param>
/// <param name="Variance">The max variance (+ or - Base) to expect for the calculation</param>
[CustomEditor("res://Scenes/ConfigEditor/BirdStatFieldEditor.tscn")]
public record struct RandomizedBirdStat(float Base, float Variance)
{
    [JsonProperty("base")] public float Base { get; set; } = Base;
    [JsonProperty("variance")] public float Variance { get; set; } = Variance;

    /// <summary>
    /// Calculates a final value based off of this stat with some variance factored in.
    /// </summary>
    /// <param name="random">
    /// The RNG to use. Should be seeded with some deterministic value for consistency.
    /// </param>
    /// <returns>A calculated value centered around the Base value with the Variance to accommodate.</returns>
    public float Calculate(NoiseBasedRng random)
    {
        // Variance is a per-side amount: Base 10 with Variance 4 yields
        // values between 6 and 14.
        return Base + random.NextFloat(-Variance, Variance);
    }

    public override string ToString()
    {
        return $"{Base} +/- {Variance}";
    }
}
