// Stand-in for the Godot engine's C# API: Camera3D, a perspective camera that unprojects world points with real
// maths against its viewport's size (the field of view is vertical; nothing is rendered).
namespace Godot;

public partial class Camera3D : Node3D
{
    private bool _current;
    private Viewport _viewport;

    public float Fov { get; set; } = 75f;

    public float Far { get; set; } = 4000f;

    public bool Current
    {
        get => IsCurrent();
        set
        {
            if (value)
                MakeCurrent();
            else
                ClearCurrent();
        }
    }

    public void MakeCurrent()
    {
        _current = true;
        _viewport?.SetCurrentCamera3D(this);
    }

    public void ClearCurrent(bool enableNext = true)
    {
        _current = false;
        if (_viewport != null && _viewport.CurrentCamera3D == this)
            _viewport.SetCurrentCamera3D(enableNext ? _viewport.OtherCamera3D(this) : null);
    }

    public bool IsCurrent() => _viewport != null ? _viewport.CurrentCamera3D == this : _current;

    private protected override void OnEnterTree()
    {
        base.OnEnterTree();
        _viewport = GetViewport();
        _viewport?.AddCamera3D(this);
        if (_current)
            _viewport?.SetCurrentCamera3D(this);
    }

    private protected override void OnExitTree()
    {
        _current = IsCurrent();
        _viewport?.RemoveCamera3D(this);
        _viewport = null;
        base.OnExitTree();
    }

    /// <summary>Where a world point lands on the viewport, in pixels from its top left.</summary>
    public Vector2 UnprojectPosition(Vector3 worldPoint)
    {
        Vector3 local = GlobalTransform.Orthonormalized().AffineInverse() * worldPoint;
        Vector2 size = ViewportSize();
        float tanHalf = MathF.Tan(Mathf.DegToRad(Fov) * 0.5f);
        float aspect = size.X / size.Y;
        float depth = -local.Z;
        float x = local.X / (depth * tanHalf * aspect);
        float y = local.Y / (depth * tanHalf);
        return new Vector2((x * 0.5f + 0.5f) * size.X, (-y * 0.5f + 0.5f) * size.Y);
    }

    private Vector2 ViewportSize() => GetViewport()?.GetVisibleRect().Size ?? new Vector2(1152, 648);
}
