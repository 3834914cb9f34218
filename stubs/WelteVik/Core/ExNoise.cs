// Replaces the studio framework: seeds for the noise-based random generators.
using System;

namespace WelteVikCore.Core;

public static partial class ExNoise
{
    /// <summary>The low 32 bits of the milliseconds since the Unix epoch: a seed that differs per launch.</summary>
    public static int EpochTimeSeedMillis()
    {
        return unchecked((int)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    }
}
