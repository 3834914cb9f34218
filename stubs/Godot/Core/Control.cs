// Stand-in for the Godot engine's C# API: Control, the base of UI nodes (focus, layout values, tooltips).
namespace Godot;

public partial class Control : CanvasItem
{
    public enum FocusModeEnum : long
    {
        None = 0,
        Click = 1,
        All = 2,
    }

    public enum MouseFilterEnum : long
    {
        Stop = 0,
        Pass = 1,
        Ignore = 2,
    }

    public const long NotificationResized = 40;
    public const long NotificationMouseEnter = 41;
    public const long NotificationMouseExit = 42;
    public const long NotificationFocusEnter = 43;
    public const long NotificationFocusExit = 44;
    public const long NotificationThemeChanged = 45;

    public event Action FocusEntered { add => AddSignalHandler(SignalName.FocusEntered, value); remove => RemoveSignalHandler(SignalName.FocusEntered, value); }
    public event Action FocusExited { add => AddSignalHandler(SignalName.FocusExited, value); remove => RemoveSignalHandler(SignalName.FocusExited, value); }
    public event Action MouseEntered { add => AddSignalHandler(SignalName.MouseEntered, value); remove => RemoveSignalHandler(SignalName.MouseEntered, value); }
    public event Action MouseExited { add => AddSignalHandler(SignalName.MouseExited, value); remove => RemoveSignalHandler(SignalName.MouseExited, value); }
    public event Action Resized { add => AddSignalHandler(SignalName.Resized, value); remove => RemoveSignalHandler(SignalName.Resized, value); }

    public FocusModeEnum FocusMode { get; set; }

    public MouseFilterEnum MouseFilter { get; set; }

    public string TooltipText { get; set; } = "";

    public void GrabFocus()
    {
        if (IsInsideTree() && FocusMode != FocusModeEnum.None)
            GetViewport().SetFocusOwner(this);
    }

    public bool HasFocus() => IsInsideTree() && GetViewport().GuiGetFocusOwner() == this;

    public void ReleaseFocus()
    {
        if (HasFocus())
            GetViewport().GuiReleaseFocus();
    }

    internal void OnFocusEntered()
    {
        _Notification((int)NotificationFocusEnter);
        EmitSignal(SignalName.FocusEntered);
    }

    internal void OnFocusExited()
    {
        _Notification((int)NotificationFocusExit);
        EmitSignal(SignalName.FocusExited);
    }

    private protected override void OnExitTree()
    {
        if (HasFocus())
            GetViewport().GuiReleaseFocus();
        base.OnExitTree();
    }

    public new partial class MethodName : CanvasItem.MethodName
    {
        public static readonly StringName GrabFocus = "grab_focus";
    }

    public new partial class SignalName : CanvasItem.SignalName
    {
        public static readonly StringName FocusEntered = "focus_entered";
        public static readonly StringName FocusExited = "focus_exited";
        public static readonly StringName MouseEntered = "mouse_entered";
        public static readonly StringName MouseExited = "mouse_exited";
        public static readonly StringName Resized = "resized";
    }
}
