// Stand-in for the Godot engine's C# API: CanvasItem, the base of 2D and UI nodes (visibility, drawing kept as values).
namespace Godot;

public partial class CanvasItem : Node
{
    public const long NotificationVisibilityChanged = 31;

    private bool _visible = true;

    public bool Visible
    {
        get => _visible;
        set
        {
            if (_visible == value)
                return;
            _visible = value;
            // Only this item gets the notification and the signals here; Godot also passes a
            // visibility change on to the descendant CanvasItems whose visibility in the tree
            // changes with it.
            _Notification((int)NotificationVisibilityChanged);
            OnVisibilityChanged();
            EmitSignal(SignalName.VisibilityChanged);
            if (!value)
                EmitSignal(SignalName.Hidden);
        }
    }

    public Color Modulate { get; set; } = new(1, 1, 1, 1);

    public Color SelfModulate { get; set; } = new(1, 1, 1, 1);

    public Material? Material { get; set; }

    public bool TopLevel { get; set; }

    public void Show() => Visible = true;

    public void Hide() => Visible = false;

    public void SetVisible(bool visible) => Visible = visible;

    /// <summary>Visible, and each CanvasItem above it up to its canvas layer is visible too.</summary>
    public bool IsVisibleInTree()
    {
        if (!IsInsideTree())
            return false;
        for (Node? n = this; n != null; n = n.GetParent())
        {
            if (n is CanvasItem item && !item._visible)
                return false;
            if (n is CanvasLayer layer)
                return layer.Visible;
            if (n is Window window && !window.Visible)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Nothing is scheduled here, so _Draw is never called through this; in Godot this queues a
    /// redraw that calls _Draw on the next frame.
    /// </summary>
    public void QueueRedraw()
    {
    }

    /// <summary>
    /// Input.MousePosition comes back with no canvas transform applied; Godot converts the mouse
    /// position through this item's canvas transform, so with a camera or a moved canvas the two
    /// differ.
    /// </summary>
    public Vector2 GetGlobalMousePosition() => Input.MousePosition;

    // Drawing gives no output.

    public void DrawRect(Rect2 rect, Color color, bool filled = true, float width = -1f, bool antialiased = false)
    {
    }

    public void DrawCircle(Vector2 position, float radius, Color color, bool filled = true, float width = -1f, bool antialiased = false)
    {
    }

    public void DrawArc(Vector2 center, float radius, float startAngle, float endAngle, int pointCount, Color color,
        float width = -1f, bool antialiased = false)
    {
    }

    public void DrawDashedLine(Vector2 from, Vector2 to, Color color, float width = -1f, float dash = 2f, bool aligned = true, bool antialiased = false)
    {
    }

    public void DrawString(Font font, Vector2 pos, string text, HorizontalAlignment alignment = HorizontalAlignment.Left,
        float width = -1f, int fontSize = 16, Color? modulate = null,
        TextServer.JustificationFlag justificationFlags = TextServer.JustificationFlag.Kashida | TextServer.JustificationFlag.WordBound,
        TextServer.Direction direction = TextServer.Direction.Auto, TextServer.Orientation orientation = TextServer.Orientation.Horizontal, float oversampling = 0f)
    {
    }

    public void DrawTexture(Texture2D texture, Vector2 position, Color? modulate = null)
    {
    }

    public void DrawTextureRect(Texture2D texture, Rect2 rect, bool tile, Color? modulate = null, bool transpose = false)
    {
    }

    public void DrawStyleBox(StyleBox styleBox, Rect2 rect)
    {
    }

    public virtual void _Draw()
    {
    }

    /// <summary>The stand-in's hook when Visible changes.</summary>
    private protected virtual void OnVisibilityChanged()
    {
    }

    public new partial class SignalName : Node.SignalName
    {
        public static readonly StringName VisibilityChanged = "visibility_changed";
        public static readonly StringName Hidden = "hidden";
    }
}

public partial class CanvasLayer : Node
{
    private bool _visible = true;

    public bool Visible
    {
        get => _visible;
        set
        {
            if (_visible == value)
                return;
            _visible = value;
            EmitSignal(SignalName.VisibilityChanged);
        }
    }

    public new partial class SignalName : Node.SignalName
    {
        public static readonly StringName VisibilityChanged = "visibility_changed";
    }
}
