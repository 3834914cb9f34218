// Stand-in for the Godot engine's C# API: CanvasItem, the base of 2D and UI nodes (visibility, drawing kept as values).
namespace Godot;

public partial class CanvasItem : Node
{
    public const long NotificationDraw = 30;
    public const long NotificationVisibilityChanged = 31;

    private bool _visible = true;

    public event Action VisibilityChanged { add => AddSignalHandler(SignalName.VisibilityChanged, value); remove => RemoveSignalHandler(SignalName.VisibilityChanged, value); }
    public event Action Hidden { add => AddSignalHandler(SignalName.Hidden, value); remove => RemoveSignalHandler(SignalName.Hidden, value); }
    public event Action Draw { add => AddSignalHandler(SignalName.Draw, value); remove => RemoveSignalHandler(SignalName.Draw, value); }

    public bool Visible
    {
        get => _visible;
        set
        {
            if (_visible == value)
                return;
            _visible = value;
            _Notification((int)NotificationVisibilityChanged);
            OnVisibilityChanged();
            EmitSignal(SignalName.VisibilityChanged);
            if (!value)
                EmitSignal(SignalName.Hidden);
        }
    }

    public int ZIndex { get; set; }

    public bool ZAsRelative { get; set; } = true;

    public bool TopLevel { get; set; }

    public bool ShowBehindParent { get; set; }

    public uint LightMask { get; set; } = 1;

    public uint VisibilityLayer { get; set; } = 1;

    public void Show() => Visible = true;

    public void Hide() => Visible = false;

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

    public void QueueRedraw()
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
        public static readonly StringName Draw = "draw";
    }
}

public partial class CanvasLayer : Node
{
    public event Action VisibilityChanged { add => AddSignalHandler(SignalName.VisibilityChanged, value); remove => RemoveSignalHandler(SignalName.VisibilityChanged, value); }

    private bool _visible = true;

    public int Layer { get; set; } = 1;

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

    public bool FollowViewportEnabled { get; set; }

    public void Show() => Visible = true;

    public void Hide() => Visible = false;

    public new partial class SignalName : Node.SignalName
    {
        public static readonly StringName VisibilityChanged = "visibility_changed";
    }
}
