// Stand-in for the Godot engine's C# API: Viewport and Window (GUI focus, input handling).
namespace Godot;

public partial class Viewport : Node
{
    private bool _inputHandled;
    private Control? _focusOwner;

    public event Action SizeChanged { add => AddSignalHandler(SignalName.SizeChanged, value); remove => RemoveSignalHandler(SignalName.SizeChanged, value); }

    public bool GuiDisableInput { get; set; }

    public bool TransparentBg { get; set; }

    public void SetInputAsHandled() => _inputHandled = true;

    public bool IsInputHandled() => _inputHandled;

    /// <summary>Delivers the event to this viewport's nodes now (the Input state is not touched, as in Godot).</summary>
    public void PushInput(InputEvent @event, bool inLocalCoords = false) => DeliverInputLocally(@event);

    /// <summary>
    /// Godot's order within one viewport: _Input (last node first), the focused control's GUI input, _ShortcutInput,
    /// _UnhandledKeyInput and _UnhandledInput, until a node marks the event handled. Nodes inside a sub-viewport are
    /// not reached: a SubViewportContainer (or code calling PushInput) passes events on to its sub-viewports.
    /// </summary>
    internal void DeliverInputLocally(InputEvent @event)
    {
        _inputHandled = false;
        var nodes = new List<Node>();
        CollectOwnNodes(this, nodes);
        nodes.Reverse();
        if (Deliver(nodes, n => n.InputEnabled || n is SubViewportContainer, n =>
            {
                n._Input(@event);
                if (n is SubViewportContainer container && !_inputHandled)
                    container.ForwardInput(@event);
            }))
            return;
        if (!GuiDisableInput && GuiInput(@event))
            return;
        if (@event is InputEventKey or InputEventJoypadButton or InputEventAction
            && Deliver(nodes, n => n.ShortcutInputEnabled, n => n._ShortcutInput(@event)))
            return;
        if (@event is InputEventKey && Deliver(nodes, n => n.UnhandledKeyInputEnabled, n => n._UnhandledKeyInput(@event)))
            return;
        Deliver(nodes, n => n.UnhandledInputEnabled, n => n._UnhandledInput(@event));
    }

    /// <summary>The nodes whose viewport this is: the subtree, without what lies inside nested viewports.</summary>
    private static void CollectOwnNodes(Node node, List<Node> nodes)
    {
        foreach (Node child in node.Children)
        {
            nodes.Add(child);
            if (child is not Viewport)
                CollectOwnNodes(child, nodes);
        }
    }

    private bool Deliver(List<Node> nodes, Func<Node, bool> enabled, Action<Node> call)
    {
        foreach (Node node in nodes)
        {
            if (!IsInstanceValid(node) || !node.IsInsideTree() || !enabled(node) || !node.CanProcess())
                continue;
            ScriptCalls.Run(() => call(node));
            if (_inputHandled)
                return true;
        }
        return false;
    }

    /// <summary>The viewport's size changed: SizeChanged, and its top-level controls follow their anchors.</summary>
    internal void OnSizeChanged()
    {
        EmitSignal(SignalName.SizeChanged);
        RelayoutControls(this);
    }

    private static void RelayoutControls(Node node)
    {
        foreach (Node child in node.Children)
        {
            if (child is Control control)
                control.UpdateRect();
            else if (child is not Viewport)
                RelayoutControls(child);
        }
    }

    /// <summary>
    /// GUI input: the focused control gets the event in _GuiInput, then its built-in behaviour, then its parents
    /// (while the event is not accepted); with nothing focused, ui_focus_next and the directions focus a first control.
    /// Mouse events reach no control (nothing is laid out on a screen); a host clicks controls by path instead.
    /// </summary>
    internal bool GuiInput(InputEvent @event)
    {
        if (@event is InputEventMouse)
            return false;
        Control? focus = GuiGetFocusOwner();
        if (focus == null)
        {
            if (@event.IsPressed() && (@event.IsAction("ui_focus_next") || @event.IsAction("ui_down") || @event.IsAction("ui_right")))
            {
                Control? first = Control.FocusableControls(this).FirstOrDefault();
                if (first != null)
                {
                    first.GrabFocus();
                    SetInputAsHandled();
                    return true;
                }
            }
            return false;
        }
        for (Control? control = focus; control != null; control = control.GetParent() as Control)
        {
            if (control.MouseFilter == Control.MouseFilterEnum.Ignore && control != focus)
                continue;
            control.EmitSignal(Control.SignalName.GuiInput, @event);
            ScriptCalls.Run(() => control._GuiInput(@event));
            if (IsInputHandled())
                return true;
            if (control == focus && control.BuiltInGuiInput(@event))
            {
                SetInputAsHandled();
                return true;
            }
        }
        if (@event.IsPressed() && focus.NavigateFocus(@event))
        {
            SetInputAsHandled();
            return true;
        }
        return false;
    }

    public Control? GuiGetFocusOwner() => _focusOwner != null && IsInstanceValid(_focusOwner) && _focusOwner.IsInsideTree() ? _focusOwner : null;

    public void GuiReleaseFocus()
    {
        Control? old = GuiGetFocusOwner();
        _focusOwner = null;
        old?.OnFocusExited();
    }

    internal void SetFocusOwner(Control control)
    {
        Control? old = GuiGetFocusOwner();
        if (old == control)
            return;
        _focusOwner = control;
        old?.OnFocusExited();
        control.OnFocusEntered();
        EmitSignal(SignalName.GuiFocusChanged, control);
    }

    public new partial class SignalName : Node.SignalName
    {
        public static readonly StringName GuiFocusChanged = "gui_focus_changed";
        public static readonly StringName SizeChanged = "size_changed";
    }
}

public partial class Window : Viewport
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
            OnWindowVisibilityChanged(value);
        }
    }

    /// <summary>The stand-in's hook when a window shows or hides.</summary>
    private protected virtual void OnWindowVisibilityChanged(bool visible)
    {
    }

    /// <summary>The size; the root window's is the display's window size.</summary>
    public Vector2I Size
    {
        get => GetParent() == null ? DisplayServer.WindowGetSize() : _size;
        set
        {
            if (GetParent() == null)
                DisplayServer.WindowSetSize(value);
            else
            {
                _size = value;
                OnSizeChanged();
            }
        }
    }

    private Vector2I _size = new(100, 100);

    internal void EnterAsRoot(SceneTree tree) => EnterTreeAsRoot(tree);

    public new partial class SignalName : Viewport.SignalName
    {
        public static readonly StringName VisibilityChanged = "visibility_changed";
    }
}
