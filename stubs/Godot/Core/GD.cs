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

    public static void Print(params object?[] what) => Console.WriteLine(Join(what));

    public static void Print(string what) => Console.WriteLine(what);

    public static void PrintS(params object?[] what) => Console.WriteLine(string.Join(" ", what.Select(w => Join(new[] { w }))));

    public static void PrintT(params object?[] what) => Console.WriteLine(string.Join("\t", what.Select(w => Join(new[] { w }))));

    public static void PrintRaw(params object?[] what) => Console.Write(Join(what));

    /// <summary>Prints the text with its BBCode tags removed.</summary>
    public static void PrintRich(params object?[] what) =>
        Console.WriteLine(System.Text.RegularExpressions.Regex.Replace(Join(what), @"\[/?[a-zA-Z_]+[^\]]*\]", ""));

    public static void PrintErr(params object?[] what) => Console.Error.WriteLine(Join(what));

    public static void PrintErr(string what) => Console.Error.WriteLine(what);

    public static void PushError(params object?[] what) => Console.Error.WriteLine("ERROR: " + Join(what));

    public static void PushError(string message) => Console.Error.WriteLine("ERROR: " + message);

    public static void PushWarning(params object?[] what) => Console.Error.WriteLine("WARNING: " + Join(what));

    public static void PushWarning(string message) => Console.Error.WriteLine("WARNING: " + message);

    public static string Str(params Variant[] what) => string.Concat(what.Select(w => w.ToString()));

    public static string VarToStr(Variant var) => var.ToString();

    public static void Randomize() => _random = new Random();

    public static void Seed(ulong seed) => _random = new Random((int)(seed ^ (seed >> 32)));

    public static uint Randi() => (uint)_random.NextInt64(0, (long)uint.MaxValue + 1);

    public static float Randf() => _random.NextSingle();

    public static double RandRange(double from, double to) => from + _random.NextDouble() * (to - from);

    public static int RandRange(int from, int to) => from > to ? _random.Next(to, from + 1) : _random.Next(from, to + 1);

    public static double Randfn(double mean, double deviation)
    {
        double u1 = 1.0 - _random.NextDouble();
        double u2 = _random.NextDouble();
        return mean + deviation * Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
    }

    public static int Hash(Variant var) => var.GetHashCode();
}
