// Stand-in for the Godot engine's C# API: collision objects and bodies (no physics runs).
namespace Godot;

public partial class CollisionObject3D : Node3D
{
}

public partial class PhysicsBody3D : CollisionObject3D
{
}

public partial class StaticBody3D : PhysicsBody3D
{
}

public partial class CharacterBody3D : PhysicsBody3D
{
}

public partial class Area3D : CollisionObject3D
{
}

public partial class CollisionShape3D : Node3D
{
}
