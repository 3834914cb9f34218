// Stand-in for the Godot engine's C# API: SubViewport and SubViewportContainer (sizes and modes kept; nothing renders).
namespace Godot;

public partial class Viewport
{
    /// <summary>The visible area: the window's size for a Window, the set size for a SubViewport.</summary>
    public Rect2 GetVisibleRect() => new(Vector2.Zero, this switch
    {
        Window window => (Vector2)window.Size,
        SubViewport sub => (Vector2)sub.Size,
        _ => (Vector2)DisplayServer.WindowGetSize(),
    });

    public Control? GuiGetHoveredControl() => null;
}

public partial class SubViewport : Viewport
{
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

    public new partial class PropertyName : Viewport.PropertyName
    {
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
