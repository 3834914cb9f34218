// Stand-in for the Godot engine's C# API: RefCounted, the base of objects freed by the garbage collector.
namespace Godot;

public partial class RefCounted : GodotObject
{
}
