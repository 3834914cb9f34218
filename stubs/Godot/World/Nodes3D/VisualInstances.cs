// Stand-in for the Godot engine's C# API: visual 3D nodes (meshes, sprites, 3D labels, particles). Values are
// kept; nothing is drawn.
namespace Godot;

public partial class VisualInstance3D : Node3D
{
}

public partial class GeometryInstance3D : VisualInstance3D
{
    public Material MaterialOverride { get; set; }

    /// <summary>0 means no limit.</summary>
    public float VisibilityRangeEnd { get; set; }

    public void SetMaterialOverride(Material material) => MaterialOverride = material;
}

public partial class MeshInstance3D : GeometryInstance3D
{
    private readonly Dictionary<int, Material> _surfaceOverrides = new();

    public Mesh Mesh { get; set; }

    public int GetSurfaceOverrideMaterialCount() => Mesh?.GetSurfaceCount() ?? 0;

    public void SetSurfaceOverrideMaterial(int surface, Material material) => _surfaceOverrides[surface] = material;

    public Material GetSurfaceOverrideMaterial(int surface) => _surfaceOverrides.GetValueOrDefault(surface);

    /// <summary>What a surface is drawn with: the node's override, the surface override, else the mesh's own.</summary>
    public Material GetActiveMaterial(int surface) =>
        MaterialOverride ?? GetSurfaceOverrideMaterial(surface) ?? (surface < GetSurfaceOverrideMaterialCount() ? Mesh.SurfaceGetMaterial(surface) : null);
}

public partial class SpriteBase3D : GeometryInstance3D
{
    public bool FlipH { get; set; }

    public Color Modulate { get; set; } = Colors.White;
}

/// <summary>A texture (or one frame of a sprite sheet of Hframes × Vframes) shown in 3D.</summary>
public partial class Sprite3D : SpriteBase3D
{
    private int _frame;

    public Texture2D Texture { get; set; }

    public int Hframes { get; set; } = 1;

    public int Vframes { get; set; } = 1;

    /// <summary>An index outside the sheet is ignored, as in Godot.</summary>
    public int Frame
    {
        get => _frame;
        set
        {
            if (value >= 0 && value < Hframes * Vframes)
                _frame = value;
        }
    }
}

public partial class Label3D : GeometryInstance3D
{
    public string Text { get; set; } = "";
}

/// <summary>
/// Particles: emission is only timed (none are simulated). One-shot emission stops after a lifetime, and
/// <see cref="Finished"/> comes a lifetime after emission stops.
/// </summary>
public partial class GpuParticles3D : GeometryInstance3D
{
    private bool _emitting = true;
    private int _emission;

    public event Action Finished { add => AddSignalHandler(SignalName.Finished, value); remove => RemoveSignalHandler(SignalName.Finished, value); }

    public bool Emitting
    {
        get => _emitting;
        set
        {
            if (_emitting == value)
                return;
            _emitting = value;
            if (value)
                StartEmission();
            else
                StopEmission();
        }
    }

    public bool OneShot { get; set; }

    public double Lifetime { get; set; } = 1.0;

    public float SpeedScale { get; set; } = 1f;

    /// <summary>The mesh each particle is drawn with. The missing scene would have held one: a blank quad with a blank material.</summary>
    public Mesh DrawPass1 { get; set; } = new PrimitiveMesh { Material = new StandardMaterial3D() };

    public void Restart()
    {
        _emitting = true;
        StartEmission();
    }

    private protected override void OnEnterTree()
    {
        base.OnEnterTree();
        if (_emitting)
            StartEmission();
    }

    private void StartEmission()
    {
        int emission = ++_emission;
        if (OneShot)
            After(Lifetime, () =>
            {
                if (emission != _emission)
                    return;
                _emitting = false;
                EmitSignal(SignalName.Finished);
            });
    }

    private void StopEmission()
    {
        int emission = ++_emission;
        After(Lifetime, () =>
        {
            if (emission == _emission)
                EmitSignal(SignalName.Finished);
        });
    }

    private void After(double seconds, Action action)
    {
        if (IsInsideTree())
            GetTree().CreateTimer(seconds / Math.Max(SpeedScale, 0.01f)).Timeout += action;
    }

    public new partial class SignalName : GeometryInstance3D.SignalName
    {
        public static readonly StringName Finished = "finished";
    }
}
