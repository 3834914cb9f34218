// Stand-in for the Godot engine's C# API: materials and shaders (values are kept; nothing is drawn).
namespace Godot;

public partial class Material : Resource
{
    public int RenderPriority { get; set; }
}

public partial class BaseMaterial3D : Material
{
    public enum TransparencyEnum : long
    {
        Disabled = 0,
        Alpha = 1,
        AlphaScissor = 2,
        AlphaHash = 3,
        AlphaDepthPrePass = 4,
    }

    public enum CullModeEnum : long
    {
        Back = 0,
        Front = 1,
        Disabled = 2,
    }

    public enum BillboardModeEnum : long
    {
        Disabled = 0,
        Enabled = 1,
        FixedY = 2,
        Particles = 3,
    }

    public Color AlbedoColor { get; set; } = Colors.White;

    public Texture2D AlbedoTexture { get; set; }

    public TransparencyEnum Transparency { get; set; }

    public float AlphaScissorThreshold { get; set; } = 0.5f;

    public CullModeEnum CullMode { get; set; }

    public BillboardModeEnum BillboardMode { get; set; }

    public bool TextureRepeat { get; set; } = true;
}

public partial class StandardMaterial3D : BaseMaterial3D
{
}

public partial class ShaderMaterial : Material
{
    private Dictionary<StringName, Variant> _parameters = new();

    public Shader Shader { get; set; }

    public void SetShaderParameter(StringName param, Variant value) => _parameters[param] = value;

    public override Resource Duplicate(bool subresources = false)
    {
        var copy = (ShaderMaterial)base.Duplicate(subresources);
        copy._parameters = new Dictionary<StringName, Variant>(_parameters);
        return copy;
    }
}

/// <summary>Shader code as text (not compiled).</summary>
public partial class Shader : Resource
{
}
