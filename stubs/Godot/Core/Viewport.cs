// Stand-in for the Godot engine's C# API: Viewport and Window (GUI focus, input handling).
namespace Godot;

public partial class Viewport : Node
{
    private bool _inputHandled;
    private Control? _focusOwner;

    public event Action<Control> GuiFocusChanged { add => AddSignalHandler(SignalName.GuiFocusChanged, value); remove => RemoveSignalHandler(SignalName.GuiFocusChanged, value); }
    public event Action SizeChanged { add => AddSignalHandler(SignalName.SizeChanged, value); remove => RemoveSignalHandler(SignalName.SizeChanged, value); }

    public bool GuiDisableInput { get; set; }

    public bool Disable3D { get; set; }

    public bool TransparentBg { get; set; }

    public bool HandleInputLocally { get; set; } = true;

    public void SetInputAsHandled()
    {
        if (IsInsideTree())
            GetTree().InputHandled = true;
        else
            _inputHandled = true;
    }

    public bool IsInputHandled() => IsInsideTree() ? GetTree().InputHandled : _inputHandled;

    public void PushInput(InputEvent @event, bool inLocalCoords = false) => Input.ParseInputEvent(@event);

    public Vector2 GetMousePosition() => Input.MousePosition;

    public void WarpMouse(Vector2 position) => Input.WarpMouse(position);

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
            control._GuiInput(@event);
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
    public event Action CloseRequested { add => AddSignalHandler(SignalName.CloseRequested, value); remove => RemoveSignalHandler(SignalName.CloseRequested, value); }
    public event Action FocusEntered { add => AddSignalHandler(SignalName.FocusEntered, value); remove => RemoveSignalHandler(SignalName.FocusEntered, value); }
    public event Action FocusExited { add => AddSignalHandler(SignalName.FocusExited, value); remove => RemoveSignalHandler(SignalName.FocusExited, value); }

    public string Title { get; set; } = "";

    public bool Visible { get; set; } = true;

    public bool Unresizable { get; set; }

    public bool Borderless { get; set; }

    public bool AlwaysOnTop { get; set; }

    internal void EnterAsRoot(SceneTree tree) => EnterTreeAsRoot(tree);

    public bool HasFocus() => true;

    public void GrabFocus()
    {
    }

    public new partial class SignalName : Viewport.SignalName
    {
        public static readonly StringName CloseRequested = "close_requested";
        public static readonly StringName FocusEntered = "focus_entered";
        public static readonly StringName FocusExited = "focus_exited";
    }
}
