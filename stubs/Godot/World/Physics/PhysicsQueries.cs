// Stand-in for the Godot engine's C# API: physics queries (a ray hits nothing).
namespace Godot;

public partial class PhysicsRayQueryParameters3D : RefCounted
{
}

public partial class PhysicsDirectSpaceState3D : GodotObject
{
}
