// Stand-in for the Godot engine's C# API: SubViewport and SubViewportContainer (sizes and modes kept; nothing renders).
namespace Godot;

public partial class Viewport
{
    public enum Msaa : long
    {
        Disabled = 0,
        Msaa2X = 1,
        Msaa4X = 2,
        Msaa8X = 3,
        Max = 4,
    }

    public enum ScreenSpaceAAEnum : long
    {
        Disabled = 0,
        Fxaa = 1,
        Smaa = 2,
        Max = 3,
    }

    public enum Scaling3DModeEnum : long
    {
        Bilinear = 0,
        Fsr = 1,
        Fsr2 = 2,
        MetalfxSpatial = 3,
        MetalfxTemporal = 4,
        Max = 5,
    }

    public enum DefaultCanvasItemTextureFilter : long
    {
        Nearest = 0,
        Linear = 1,
        LinearWithMipmaps = 2,
        NearestWithMipmaps = 3,
        Max = 4,
    }

    public enum DebugDrawEnum : long
    {
        Disabled = 0,
        Unshaded = 1,
        Lighting = 2,
        Overdraw = 3,
        Wireframe = 4,
    }

    public Msaa Msaa2D { get; set; }

    public Msaa Msaa3D { get; set; }

    public ScreenSpaceAAEnum ScreenSpaceAA { get; set; }

    public bool UseTaa { get; set; }

    public bool UseDebanding { get; set; }

    public bool UseOcclusionCulling { get; set; }

    public float MeshLodThreshold { get; set; } = 1f;

    public Scaling3DModeEnum Scaling3DMode { get; set; }

    public float Scaling3DScale { get; set; } = 1f;

    public float FsrSharpness { get; set; } = 0.2f;

    public float TextureMipmapBias { get; set; }

    public DebugDrawEnum DebugDraw { get; set; }

    public DefaultCanvasItemTextureFilter CanvasItemDefaultTextureFilter { get; set; } = DefaultCanvasItemTextureFilter.Linear;

    public bool AudioListenerEnable2D { get; set; }

    public bool AudioListenerEnable3D { get; set; }

    public bool PhysicsObjectPicking { get; set; }

    public bool GuiEmbedSubwindows { get; set; }

    public bool SnapControlsToPixels { get; set; } = true;

    public int PositionalShadowAtlasSize { get; set; } = 2048;

    public bool PositionalShadowAtlas16Bits { get; set; } = true;

    /// <summary>The visible area: the window's size for a Window, the set size for a SubViewport.</summary>
    public Rect2 GetVisibleRect() => new(Vector2.Zero, this switch
    {
        Window window => (Vector2)window.Size,
        SubViewport sub => (Vector2)sub.Size,
        _ => (Vector2)DisplayServer.WindowGetSize(),
    });

    public Control? GuiGetHoveredControl() => null;

    public bool GuiIsDragging() => false;

    public bool GuiIsDragSuccessful() => false;

    public void UpdateMouseCursorState()
    {
    }
}

public partial class SubViewport : Viewport
{
    public enum ClearMode : long
    {
        Always = 0,
        Never = 1,
        Once = 2,
    }

    public enum UpdateMode : long
    {
        Disabled = 0,
        Once = 1,
        WhenVisible = 2,
        WhenParentVisible = 3,
        Always = 4,
    }

    private Vector2I _size = new(512, 512);

    public Vector2I Size
    {
        get => _size;
        set
        {
            if (_size == value)
                return;
            _size = value;
            OnSizeChanged();
        }
    }

    public Vector2I Size2DOverride { get; set; }

    public bool Size2DOverrideStretch { get; set; }

    public ClearMode RenderTargetClearMode { get; set; }

    public UpdateMode RenderTargetUpdateMode { get; set; } = UpdateMode.WhenVisible;

    public new partial class PropertyName : Viewport.PropertyName
    {
        public static readonly StringName Size = "size";
    }
}

/// <summary>Shows its SubViewport child; with Stretch on, the viewport takes the container's size (over the shrink factor).</summary>
public partial class SubViewportContainer : Container
{
    private bool _stretch;

    public SubViewportContainer()
    {
        MouseFilter = MouseFilterEnum.Stop;
        Resized += FitViewports;
    }

    public bool Stretch
    {
        get => _stretch;
        set
        {
            _stretch = value;
            FitViewports();
        }
    }

    public int StretchShrink { get; set; } = 1;

    private protected override Vector2 OwnMinimumSize()
    {
        if (_stretch)
            return Vector2.Zero;
        var minimum = Vector2.Zero;
        foreach (Node child in Children)
        {
            if (child is SubViewport viewport)
                minimum = minimum.Max((Vector2)viewport.Size * Math.Max(1, StretchShrink));
        }
        return minimum;
    }

    private void FitViewports()
    {
        if (!_stretch)
            return;
        foreach (Node child in Children)
        {
            if (child is SubViewport viewport)
                viewport.Size = new Vector2I((int)(Size.X / Math.Max(1, StretchShrink)), (int)(Size.Y / Math.Max(1, StretchShrink)));
        }
    }

    public virtual bool _PropagateInputEvent(InputEvent @event) => true;

    /// <summary>Passes an event other than a mouse one on to the sub-viewports, as Godot's container does in its input stage.</summary>
    internal void ForwardInput(InputEvent @event)
    {
        if (@event is InputEventMouse || !_PropagateInputEvent(@event))
            return;
        foreach (Node child in Children.ToArray())
        {
            if (child is SubViewport viewport)
                viewport.PushInput(@event);
        }
    }
}
