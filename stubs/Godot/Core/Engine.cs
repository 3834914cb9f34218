// Stand-in for the Godot engine's C# API: Engine (frame counters, time scale, singletons, editor flag).
namespace Godot;

public static partial class Engine
{
    private static readonly Dictionary<StringName, GodotObject> _singletons = new();

    public static double TimeScale { get; set; } = 1.0;

    public static int MaxFps { get; set; }

    public static int PhysicsTicksPerSecond { get; set; } = 60;

    public static int MaxPhysicsStepsPerFrame { get; set; } = 8;

    internal static ulong FramesDrawn { get; set; }

    internal static ulong ProcessFrames { get; set; }

    internal static ulong PhysicsFrames { get; set; }

    internal static bool InPhysicsFrame { get; set; }

    public static bool IsEditorHint() => false;

    public static bool IsInPhysicsFrame() => InPhysicsFrame;

    public static ulong GetFramesDrawn() => FramesDrawn;

    public static ulong GetProcessFrames() => ProcessFrames;

    public static ulong GetPhysicsFrames() => PhysicsFrames;

    public static double GetFramesPerSecond() => 60.0;

    public static bool HasSingleton(StringName name) => _singletons.ContainsKey(name);

    public static GodotObject GetSingleton(StringName name) => _singletons.TryGetValue(name, out var singleton) ? singleton : null!;

    public static void RegisterSingleton(StringName name, GodotObject instance) => _singletons[name] = instance;

    public static void UnregisterSingleton(StringName name) => _singletons.Remove(name);

    public static Collections.Dictionary GetVersionInfo() => new()
    {
        ["major"] = 4, ["minor"] = 4, ["patch"] = 1, ["status"] = "stable", ["build"] = "stand-in", ["string"] = "4.4.1.stable",
    };
}
