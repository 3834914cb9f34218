// Stand-in for the Godot engine's C# API: collision objects and bodies. No physics runs: layers and masks are
// kept, areas report no bodies, and a character body moves by its velocity without colliding.
namespace Godot;

public partial class CollisionObject3D : Node3D
{
    private readonly Rid _rid = Rid.Make();

    public uint CollisionLayer { get; set; } = 1;

    public uint CollisionMask { get; set; } = 1;

    public Rid GetRid() => _rid;

    public bool GetCollisionMaskValue(int layerNumber) => (CollisionMask & (1u << (layerNumber - 1))) != 0;
}

public partial class PhysicsBody3D : CollisionObject3D
{
    /// <summary>Godot's default gravity: 9.8 downward.</summary>
    public Vector3 GetGravity() => new(0, -9.8f, 0);
}

public partial class StaticBody3D : PhysicsBody3D
{
    public PhysicsMaterial PhysicsMaterialOverride { get; set; }
}

public partial class CharacterBody3D : PhysicsBody3D
{
    public Vector3 Velocity { get; set; }

    /// <summary>Moves by the velocity over one physics step. Nothing is hit, so the velocity is kept.</summary>
    public bool MoveAndSlide()
    {
        GlobalPosition += Velocity * (float)GetPhysicsProcessDeltaTime();
        return false;
    }

    public bool IsOnFloor() => false;
}

/// <summary>An area: nothing overlaps it, so it never reports a body or area.</summary>
public partial class Area3D : CollisionObject3D
{
    public event Action<Node3D> BodyEntered { add => AddSignalHandler(SignalName.BodyEntered, value); remove => RemoveSignalHandler(SignalName.BodyEntered, value); }

    public event Action<Node3D> BodyExited { add => AddSignalHandler(SignalName.BodyExited, value); remove => RemoveSignalHandler(SignalName.BodyExited, value); }

    public event Action<Area3D> AreaEntered { add => AddSignalHandler(SignalName.AreaEntered, value); remove => RemoveSignalHandler(SignalName.AreaEntered, value); }

    public event Action<Area3D> AreaExited { add => AddSignalHandler(SignalName.AreaExited, value); remove => RemoveSignalHandler(SignalName.AreaExited, value); }

    public bool Monitoring { get; set; } = true;

    public Collections.Array<Node3D> GetOverlappingBodies() => new();

    public new partial class SignalName : CollisionObject3D.SignalName
    {
        public static readonly StringName BodyEntered = "body_entered";
        public static readonly StringName BodyExited = "body_exited";
        public static readonly StringName AreaEntered = "area_entered";
        public static readonly StringName AreaExited = "area_exited";
    }
}

public partial class CollisionShape3D : Node3D
{
    public Shape3D Shape { get; set; }

    public Color DebugColor { get; set; } = new(0, 0, 0, 0);

    public bool DebugFill { get; set; } = true;

    public Shape3D GetShape() => Shape;
}
