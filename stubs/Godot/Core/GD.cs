// Stand-in for the Godot engine's C# API: GD (printing, errors, random numbers).
using System.Globalization;

namespace Godot;

public static partial class GD
{
    public static void PushError(string message) => Console.Error.WriteLine("ERROR: " + message);
}
