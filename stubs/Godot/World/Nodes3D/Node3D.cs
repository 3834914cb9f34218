// Stand-in for the Godot engine's C# API: Node3D, a node with a 3D transform relative to its parent.
namespace Godot;

public partial class Node3D : Node
{
    private Vector3 _position;
    private Vector3 _rotation;
    private Vector3 _scale = Vector3.One;
    private bool _visible = true;

    public Vector3 Position
    {
        get => _position;
        set => _position = value;
    }

    /// <summary>Euler angles in radians, YXZ order.</summary>
    public Vector3 Rotation
    {
        get => _rotation;
        set => _rotation = value;
    }

    public Vector3 RotationDegrees
    {
        get => new(Mathf.RadToDeg(_rotation.X), Mathf.RadToDeg(_rotation.Y), Mathf.RadToDeg(_rotation.Z));
        set => _rotation = new Vector3(Mathf.DegToRad(value.X), Mathf.DegToRad(value.Y), Mathf.DegToRad(value.Z));
    }

    public Vector3 Scale
    {
        get => _scale;
        set => _scale = value;
    }

    public Quaternion Quaternion
    {
        get => Quaternion.FromEuler(_rotation);
        set => _rotation = value.Normalized().GetEuler();
    }

    public Basis Basis
    {
        get => Basis.FromEuler(_rotation) * Basis.FromScale(_scale);
        set => SetBasis(value);
    }

    public Transform3D Transform
    {
        get => new(Basis, _position);
        set
        {
            SetBasis(value.Basis);
            _position = value.Origin;
        }
    }

    /// <summary>When set, the node ignores its parent's transform.</summary>
    public bool TopLevel { get; set; }

    public Transform3D GlobalTransform
    {
        get
        {
            // For a node outside the scene tree, Godot reports an error and gives the identity.
            // This stub composes the parent transforms anyway.
            Node3D parent = GetParentNode3D();
            return parent == null || TopLevel ? Transform : parent.GlobalTransform * Transform;
        }
        set
        {
            Node3D parent = GetParentNode3D();
            Transform = parent == null || TopLevel ? value : parent.GlobalTransform.AffineInverse() * value;
        }
    }

    public Vector3 GlobalPosition
    {
        get => GlobalTransform.Origin;
        set
        {
            Transform3D global = GlobalTransform;
            GlobalTransform = new Transform3D(global.Basis, value);
        }
    }

    public Basis GlobalBasis
    {
        get => GlobalTransform.Basis;
        set => GlobalTransform = new Transform3D(value, GlobalPosition);
    }

    public Vector3 GlobalRotation
    {
        get => GlobalBasis.Orthonormalized().GetEuler();
        set
        {
            Transform3D global = GlobalTransform;
            GlobalTransform = new Transform3D(Basis.FromEuler(value) * Basis.FromScale(global.Basis.Scale), global.Origin);
        }
    }

    public bool Visible
    {
        get => _visible;
        // Godot also emits visibility_changed here. This stub only stores the flag.
        set => _visible = value;
    }

    /// <summary>Visible, inside the tree, and every Node3D ancestor visible.</summary>
    public bool IsVisibleInTree()
    {
        if (!IsInsideTree())
            return false;
        for (Node node = this; node != null; node = node.GetParent())
        {
            if (node is Node3D node3D && !node3D._visible)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Godot returns null here for a top-level node. This stub returns the parent anyway.
    /// </summary>
    public Node3D GetParentNode3D() => GetParent() as Node3D;

    public World3D GetWorld3D() => GetViewport()?.FindWorld3D();

    public Vector3 ToGlobal(Vector3 localPoint) => GlobalTransform * localPoint;

    public Vector3 ToLocal(Vector3 globalPoint) => GlobalTransform.AffineInverse() * globalPoint;

    public void RotateX(float angle) => Rotate(Vector3.Right, angle);

    public void RotateY(float angle) => Rotate(Vector3.Up, angle);

    public void RotateZ(float angle) => Rotate(Vector3.Back, angle);

    /// <summary>Rotates about an axis in the parent's frame.</summary>
    public void Rotate(Vector3 axis, float angle) => SetBasis(new Basis(axis, angle) * Basis);

    /// <summary>Turns the node so that its -Z axis points at <paramref name="target"/> (global).</summary>
    public void LookAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
    {
        // Godot refuses LookAt with an error when the node is outside the scene tree. This stub
        // turns the node anyway.
        Transform3D global = GlobalTransform;
        Vector3 scale = global.Basis.Scale;
        Basis looking = Basis.LookingAt(target - global.Origin, up, useModelFront);
        GlobalTransform = new Transform3D(looking * Basis.FromScale(scale), global.Origin);
    }

    private void SetBasis(Basis basis)
    {
        _scale = basis.Scale;
        Basis rotation = basis.Orthonormalized();
        if (rotation.Determinant() < 0)
            rotation = new Basis(-rotation.X, -rotation.Y, -rotation.Z);
        _rotation = rotation.GetEuler();
    }

    public new partial class PropertyName : Node.PropertyName
    {
        public static readonly StringName Position = "position";
        public static readonly StringName Rotation = "rotation";
        public static readonly StringName Scale = "scale";
        public static readonly StringName GlobalPosition = "global_position";
        public static readonly StringName GlobalRotation = "global_rotation";
        public static readonly StringName GlobalBasis = "global_basis";
        public static readonly StringName Basis = "basis";
        public static readonly StringName Visible = "visible";
    }
}
