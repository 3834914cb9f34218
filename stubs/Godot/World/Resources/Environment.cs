// Stand-in for the Godot engine's C# API: Environment, the look of a 3D world (values are kept; nothing is rendered).
namespace Godot;

public partial class Environment : Resource
{
    public enum BGMode : long
    {
        ClearColor = 0,
        Color = 1,
        Sky = 2,
        Canvas = 3,
        Keep = 4,
        CameraFeed = 5,
    }

    public enum AmbientSource : long
    {
        Bg = 0,
        Disabled = 1,
        Color = 2,
        Sky = 3,
    }

    public enum ToneMapper : long
    {
        Linear = 0,
        Reinhardt = 1,
        Filmic = 2,
        Aces = 3,
        Agx = 4,
    }

    public BGMode BackgroundMode { get; set; } = BGMode.ClearColor;

    public AmbientSource AmbientLightSource { get; set; } = AmbientSource.Bg;

    public ToneMapper TonemapMode { get; set; } = ToneMapper.Linear;

    public bool SsaoEnabled { get; set; }

    public bool GlowEnabled { get; set; }
}
