// Stand-in for the Godot engine's C# API: the 3D side of Viewport (its world, cameras, listener and texture).
namespace Godot;

public partial class Viewport
{
    private World3D _world3D;
    private World3D _ownWorld3D;
    private readonly List<Camera3D> _cameras3D = new();

    /// <summary>The world set on this viewport; a viewport with none above it has one from the start.</summary>
    public World3D World3D
    {
        get => _world3D ??= GetParent()?.GetViewport() == null ? new World3D() : null;
        set => _world3D = value;
    }

    /// <summary>When set, the viewport shows a world of its own instead of the inherited one.</summary>
    public bool OwnWorld3D { get; set; }

    internal AudioListener3D CurrentAudioListener3D { get; set; }

    internal Camera3D CurrentCamera3D { get; private set; }

    public World3D GetWorld3D() => World3D;

    /// <summary>The world this viewport shows: its own, the one set on it, else its parent viewport's.</summary>
    public World3D FindWorld3D()
    {
        if (OwnWorld3D)
            return _ownWorld3D ??= new World3D();
        return World3D ?? GetParent()?.GetViewport()?.FindWorld3D();
    }

    /// <summary>The camera that shows this viewport's 3D world.</summary>
    public Camera3D GetCamera3D() => CurrentCamera3D;

    public ViewportTexture GetTexture() => new(this);

    internal void AddCamera3D(Camera3D camera)
    {
        _cameras3D.Add(camera);
        if (CurrentCamera3D == null)
            CurrentCamera3D = camera;
    }

    internal void RemoveCamera3D(Camera3D camera)
    {
        _cameras3D.Remove(camera);
        if (CurrentCamera3D == camera)
            CurrentCamera3D = OtherCamera3D(camera);
    }

    internal Camera3D OtherCamera3D(Camera3D except) => _cameras3D.FirstOrDefault(c => c != except);

    internal void SetCurrentCamera3D(Camera3D camera) => CurrentCamera3D = camera;
}
