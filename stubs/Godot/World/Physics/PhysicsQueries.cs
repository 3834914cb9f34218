// Stand-in for the Godot engine's C# API: physics queries. No physics world is simulated, so a ray hits nothing.
namespace Godot;

public partial class PhysicsRayQueryParameters3D : RefCounted
{
    public Vector3 From { get; set; }

    public Vector3 To { get; set; }

    public uint CollisionMask { get; set; } = uint.MaxValue;

    public Collections.Array<Rid> Exclude { get; set; } = new();

    public static PhysicsRayQueryParameters3D Create(Vector3 from, Vector3 to, uint collisionMask = uint.MaxValue, Collections.Array<Rid> exclude = null) =>
        new() { From = from, To = to, CollisionMask = collisionMask, Exclude = exclude ?? new Collections.Array<Rid>() };
}

public partial class PhysicsDirectSpaceState3D : GodotObject
{
    /// <summary>The hit as Godot reports it ("position", "normal", "collider", ...): always empty, nothing is there.</summary>
    public Collections.Dictionary IntersectRay(PhysicsRayQueryParameters3D parameters) => new();
}
