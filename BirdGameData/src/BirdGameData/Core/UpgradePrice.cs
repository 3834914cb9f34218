/*
 * An upgrade price that compounds with each level.
 */
using System;
using Newtonsoft.Json;
using WelteVikCore.Configuration;

namespace BirdGameData.Core;

public record struct UpgradePrice([property: JsonProperty("start")] float StartingCost,
    [property: JsonProperty("compound_increase")] float CompoundIncrease)
{
    public int Calculate(int level)
    {
        // The cast truncates: start 100, increase 1.5 and level 3 give 337.5, returned as 337.
        return (int)(StartingCost * MathF.Pow(CompoundIncrease, level));
    }
}
