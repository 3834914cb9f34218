// Replaces the studio framework: named timing sections that log when one runs longer than a frame's budget.
using System.Collections.Generic;
using System.Diagnostics;
using WelteVikGodot.Core;

namespace WelteVikCore.Core;

public static partial class PerfClamps
{
    /// <summary>A section longer than this (one frame at 60 fps) is logged.</summary>
    public const double BudgetMilliseconds = 16.6;

    private static readonly Dictionary<string, long> Starts = new();

    public static void Start(string name)
    {
        lock (Starts)
        {
            Starts[name] = Stopwatch.GetTimestamp();
        }
    }

    /// <summary>Returns the section's length in milliseconds, or 0 when Start was not called.</summary>
    public static double End(string name)
    {
        long start;
        lock (Starts)
        {
            if (!Starts.Remove(name, out start))
            {
                return 0;
            }
        }

        double elapsed = Stopwatch.GetElapsedTime(start).TotalMilliseconds;
        if (elapsed > BudgetMilliseconds)
        {
            LocalClient.Log($"[perf] {name} took {elapsed:0.0} ms");
        }

        return elapsed;
    }
}
