// Replaces the studio framework: small Godot-side helpers (navigation mode, version, raycast results, resource loading).
using System;
using System.Reflection;
using Godot;
using WelteVikCore.Core;

namespace WelteVikGodot.Core;

/// <summary>How the player is currently moving through the UI.</summary>
public enum NavigationMode
{
    Unfocused,
    Mouse,
    Pointer,
    Touch,
    Controller,
}

public static partial class VersionManager
{
    private static WelteVikVersion? _version;

    /// <summary>
    /// The game's version: the entry assembly's version (0.0.0 when it has none); a locally built
    /// game's branch is "local".
    /// </summary>
    public static WelteVikVersion GetVersion()
    {
        if (_version != null)
        {
            return _version;
        }

        string version = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0.0";
        _version = new WelteVikVersion { Version = version, BuildBranch = "local" };
        return _version;
    }
}

/// <summary>What PhysicsDirectSpaceState3D.IntersectRay reported; FoundSomething is false for an empty result.</summary>
public readonly partial struct RaycastResult3D
{
    public RaycastResult3D(Godot.Collections.Dictionary result)
    {
        FoundSomething = result.Count > 0;
        if (!FoundSomething)
        {
            return;
        }

        FoundBody = result.TryGetValue("collider", out var collider) ? collider.AsGodotObject() : null;
        Position = result.TryGetValue("position", out var position) ? position.AsVector3() : Vector3.Zero;
        Normal = result.TryGetValue("normal", out var normal) ? normal.AsVector3() : Vector3.Zero;
    }

    public bool FoundSomething { get; }
    public GodotObject? FoundBody { get; }

    /// <summary>Where the ray hit, in global space.</summary>
    public Vector3 Position { get; }

    /// <summary>The surface's normal at the hit.</summary>
    public Vector3 Normal { get; }
}

public static partial class SecretResourceLoader
{
    /// <summary>ResourceLoader.Load of path as a T; throws when it does not load as one.</summary>
    public static T LoadTyped<T>(string path) where T : class
    {
        return ResourceLoader.Load<T>(path) ?? throw new InvalidOperationException($"Could not load {typeof(T).Name} {path}");
    }
}

/// <summary>An audio bus made at run time with a unique name, removed again by Close.</summary>
public partial class DynamicBus
{
    private static int _nextId;

    public string BusName { get; }

    private DynamicBus(string busName)
    {
        BusName = busName;
    }

    /// <summary>The bus's current index (indices shift as other buses come and go); -1 once closed.</summary>
    public int BusIndex => AudioServer.GetBusIndex(BusName);

    public static DynamicBus CreateAndOpen()
    {
        var bus = new DynamicBus($"DynamicBus{++_nextId}");
        AudioServer.AddBus();
        AudioServer.SetBusName(AudioServer.BusCount - 1, bus.BusName);
        return bus;
    }

    public void Close()
    {
        int index = BusIndex;
        if (index >= 0)
        {
            AudioServer.RemoveBus(index);
        }
    }
}
