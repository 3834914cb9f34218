// Stand-in for the Godot engine's C# API: how the engine calls into game code (an exception is printed, the engine goes on).
namespace Godot;

/// <summary>
/// As in Godot, an exception thrown by game code that the engine called (a lifecycle method, a signal handler,
/// a deferred call, an async continuation, an RPC) is printed as an error and the frame goes on.
/// </summary>
internal static class ScriptCalls
{
    public static void Run(Action call)
    {
        try
        {
            call();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"ERROR: {e}");
        }
    }
}
