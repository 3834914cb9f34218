// Stand-in for the Godot engine's C# API: Camera3D, a perspective camera with real projection and unprojection
// against its viewport's size (the field of view is vertical; nothing is rendered).
namespace Godot;

public partial class Camera3D : Node3D
{
    private bool _current;
    private Viewport _viewport;

    public float Fov { get; set; } = 75f;

    public float Near { get; set; } = 0.05f;

    public float Far { get; set; } = 4000f;

    public uint CullMask { get; set; } = 0xFFFFF;

    public Environment Environment { get; set; }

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

    public Vector3 ProjectRayOrigin(Vector2 screenPoint) => GlobalPosition;

    /// <summary>The world direction through a viewport pixel.</summary>
    public Vector3 ProjectRayNormal(Vector2 screenPoint) =>
        (GlobalTransform.Basis.Orthonormalized() * LocalRay(screenPoint)).Normalized();

    public Vector3 ProjectLocalRayNormal(Vector2 screenPoint) => LocalRay(screenPoint).Normalized();

    /// <summary>The world point under a viewport pixel at <paramref name="zDepth"/> in front of the camera.</summary>
    public Vector3 ProjectPosition(Vector2 screenPoint, float zDepth) =>
        GlobalTransform.Orthonormalized() * (LocalRay(screenPoint) * zDepth);

    /// <summary>True for a point closer than the near plane along the view direction (or behind).</summary>
    public bool IsPositionBehind(Vector3 worldPoint)
    {
        Transform3D global = GlobalTransform;
        Vector3 eyeDirection = -global.Basis.Z.Normalized();
        return eyeDirection.Dot(worldPoint - global.Origin) < Near;
    }

    /// <summary>Between the near and far planes and inside the view's edges.</summary>
    public bool IsPositionInFrustum(Vector3 worldPoint)
    {
        Vector3 local = GlobalTransform.Orthonormalized().AffineInverse() * worldPoint;
        float depth = -local.Z;
        if (depth < Near || depth > Far)
            return false;
        Vector2 size = ViewportSize();
        float tanHalf = MathF.Tan(Mathf.DegToRad(Fov) * 0.5f);
        return MathF.Abs(local.Y) <= depth * tanHalf && MathF.Abs(local.X) <= depth * tanHalf * size.X / size.Y;
    }

    /// <summary>The camera-space direction through a pixel, with z = -1.</summary>
    private Vector3 LocalRay(Vector2 screenPoint)
    {
        Vector2 size = ViewportSize();
        float tanHalf = MathF.Tan(Mathf.DegToRad(Fov) * 0.5f);
        float x = (screenPoint.X / size.X * 2f - 1f) * tanHalf * size.X / size.Y;
        float y = (1f - screenPoint.Y / size.Y * 2f) * tanHalf;
        return new Vector3(x, y, -1f);
    }

    private Vector2 ViewportSize() => GetViewport()?.GetVisibleRect().Size ?? new Vector2(1152, 648);
}
