// Replaces the studio framework: wall-clock time helpers.
using System;

namespace WelteVikCore.Core;

public static partial class TimeUtilities
{
    /// <summary>Milliseconds since the Unix epoch.</summary>
    public static long TimeNowMilliseconds() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
}
