// Stand-in for the Godot engine's C# API: the Godot.Bridge namespace (two game files import it; nothing in it is called).
namespace Godot.Bridge;

/// <summary>The engine's script bridge; the stand-in has no engine to bridge to.</summary>
public static partial class ScriptManagerBridge
{
}
