// Stand-in for the Godot engine's C# API: Engine (frame counters, time scale, singletons, editor flag).
namespace Godot;

public static partial class Engine
{
    public static double TimeScale { get; set; } = 1.0;

    public static int MaxFps { get; set; }

    internal static ulong FramesDrawn { get; set; }

    internal static ulong ProcessFrames { get; set; }

    internal static ulong PhysicsFrames { get; set; }

    internal static bool InPhysicsFrame { get; set; }
}
