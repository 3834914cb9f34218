// Stand-in for the Godot engine's C# API: viewport sizes that the world half needs (owner: godot; fold in and delete).
namespace Godot;

public partial class Viewport
{
    /// <summary>The area the viewport shows, from its window's or sub-viewport's size.</summary>
    public Rect2 GetVisibleRect() => new(Vector2.Zero, this switch
    {
        Window window => window.Size,
        SubViewport subViewport => subViewport.Size,
        _ => new Vector2I(1152, 648),
    });
}

public partial class Window
{
    /// <summary>Godot's default window size.</summary>
    public Vector2I Size { get; set; } = new(1152, 648);
}

public partial class SubViewport : Viewport
{
    public Vector2I Size { get; set; } = new(512, 512);
}
