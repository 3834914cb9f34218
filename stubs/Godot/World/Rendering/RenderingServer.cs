// Stand-in for the Godot engine's C# API: RenderingServer. Nothing is rendered: it runs as Godot's headless "dummy" driver.
namespace Godot;

public static partial class RenderingServer
{
    /// <summary>What an empty frame shows (Godot's default clear colour).</summary>
    internal static readonly Color DefaultClearColor = new(0.3f, 0.3f, 0.3f);

    public static string GetCurrentRenderingDriverName() => "dummy";
}
