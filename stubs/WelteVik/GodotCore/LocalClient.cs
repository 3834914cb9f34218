// Replaces the studio framework: the game's log; messages go to the process console and to OnMessage listeners (the in-game console).
using System;

namespace WelteVikGodot.Core;

public static partial class LocalClient
{
    /// <summary>Raised for every Print and Error, on the thread that logged it.</summary>
    public static event Action<string>? OnMessage;

    /// <summary>Writes the parts, joined without separators, to standard output and to OnMessage.</summary>
    public static void Print(params object?[] parts)
    {
        var message = Join(parts);
        Console.Out.WriteLine(message);
        OnMessage?.Invoke(message);
    }

    /// <summary>Writes the parts to standard error and to OnMessage.</summary>
    public static void Error(params object?[] parts)
    {
        var message = Join(parts);
        Console.Error.WriteLine("ERROR: " + message);
        OnMessage?.Invoke(message);
    }

    /// <summary>Writes the parts to standard output only: the in-game console does not show them.</summary>
    public static void Log(params object?[] parts)
    {
        Console.Out.WriteLine(Join(parts));
    }

    private static string Join(object?[]? parts) => parts == null ? string.Empty : string.Concat(parts);
}
