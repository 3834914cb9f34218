// Stand-in for the Godot engine's C# API: GD (printing, errors, random numbers).
using System.Globalization;

namespace Godot;

public static partial class GD
{
    private static Random _random = new();

    private static string Join(object?[] what) =>
        string.Concat(what.Select(w => w switch
        {
            null => "<null>",
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => w.ToString(),
        }));

    public static void Print(string what) => Console.WriteLine(what);

    public static void PushError(string message) => Console.Error.WriteLine("ERROR: " + message);

    public static uint Randi() => (uint)_random.NextInt64(0, (long)uint.MaxValue + 1);
}
