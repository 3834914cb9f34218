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
    public enum ModeEnum : long
    {
        Windowed = 0,
        Minimized = 1,
        Maximized = 2,
        Fullscreen = 3,
        ExclusiveFullscreen = 4,
    }

    public enum ContentScaleModeEnum : long
    {
        Disabled = 0,
        CanvasItems = 1,
        Viewport = 2,
    }

    public enum ContentScaleAspectEnum : long
    {
        Ignore = 0,
        Keep = 1,
        KeepWidth = 2,
        KeepHeight = 3,
        Expand = 4,
    }

    public enum ContentScaleStretchEnum : long
    {
        Fractional = 0,
        Integer = 1,
    }

    public enum WindowInitialPosition : long
    {
        Absolute = 0,
        CenterPrimaryScreen = 1,
        CenterMainWindowScreen = 2,
        CenterOtherScreen = 3,
        CenterScreenWithMouseFocus = 4,
        CenterScreenWithKeyboardFocus = 5,
    }

    private bool _visible = true;

    public event Action CloseRequested { add => AddSignalHandler(SignalName.CloseRequested, value); remove => RemoveSignalHandler(SignalName.CloseRequested, value); }
    public event Action FocusEntered { add => AddSignalHandler(SignalName.FocusEntered, value); remove => RemoveSignalHandler(SignalName.FocusEntered, value); }
    public event Action FocusExited { add => AddSignalHandler(SignalName.FocusExited, value); remove => RemoveSignalHandler(SignalName.FocusExited, value); }
    public event Action VisibilityChanged { add => AddSignalHandler(SignalName.VisibilityChanged, value); remove => RemoveSignalHandler(SignalName.VisibilityChanged, value); }
    public event Action AboutToPopup { add => AddSignalHandler(SignalName.AboutToPopup, value); remove => RemoveSignalHandler(SignalName.AboutToPopup, value); }
    public event Action<InputEvent> WindowInput { add => AddSignalHandler(SignalName.WindowInput, value); remove => RemoveSignalHandler(SignalName.WindowInput, value); }

    public string Title { get; set; } = "";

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

    public ModeEnum Mode { get; set; }

    public Vector2I Position { get; set; }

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

    public Vector2I MinSize { get; set; }

    public Vector2I MaxSize { get; set; }

    public WindowInitialPosition InitialPosition { get; set; }

    public bool Unresizable { get; set; }

    public bool Borderless { get; set; }

    public bool AlwaysOnTop { get; set; }

    public bool Transparent { get; set; }

    public bool Unfocusable { get; set; }

    public bool Exclusive { get; set; }

    public bool Transient { get; set; }

    public bool PopupWindow { get; set; }

    public bool WrapControls { get; set; }

    public Vector2I ContentScaleSize { get; set; }

    public ContentScaleModeEnum ContentScaleMode { get; set; }

    public ContentScaleAspectEnum ContentScaleAspect { get; set; }

    public ContentScaleStretchEnum ContentScaleStretch { get; set; }

    public float ContentScaleFactor { get; set; } = 1f;

    public Theme? Theme { get; set; }

    internal void EnterAsRoot(SceneTree tree) => EnterTreeAsRoot(tree);

    public bool HasFocus() => true;

    public void GrabFocus()
    {
    }

    public void Show() => Visible = true;

    public void Hide() => Visible = false;

    public void Popup(Rect2I rect = default)
    {
        EmitSignal(SignalName.AboutToPopup);
        Visible = true;
    }

    public void PopupCentered(Vector2I minsize = default) => Popup();

    public void PopupCenteredRatio(float ratio = 0.8f) => Popup();

    public void PopupCenteredClamped(Vector2I minsize = default, float fallbackRatio = 0.75f) => Popup();

    public void PopupExclusive(Node fromNode, Rect2I rect = default) => Popup(rect);

    public void PopupExclusiveCentered(Node fromNode, Vector2I minsize = default) => Popup();

    public bool IsEmbedded() => GetParent() != null;

    public Vector2 GetContentsMinimumSize() => Vector2.Zero;

    public void ResetSize()
    {
    }

    public void MoveToForeground()
    {
    }

    public void SetFlag(long flag, bool enabled)
    {
    }

    public new partial class SignalName : Viewport.SignalName
    {
        public static readonly StringName CloseRequested = "close_requested";
        public static readonly StringName FocusEntered = "focus_entered";
        public static readonly StringName FocusExited = "focus_exited";
        public static readonly StringName VisibilityChanged = "visibility_changed";
        public static readonly StringName AboutToPopup = "about_to_popup";
        public static readonly StringName WindowInput = "window_input";
    }
}

/// <summary>A window that hides when it loses focus; it starts hidden.</summary>
public partial class Popup : Window
{
    public Popup()
    {
        Visible = false;
    }

    public event Action PopupHide { add => AddSignalHandler(SignalName.PopupHide, value); remove => RemoveSignalHandler(SignalName.PopupHide, value); }

    private protected override void OnWindowVisibilityChanged(bool visible)
    {
        if (!visible)
            EmitSignal(SignalName.PopupHide);
    }

    public new partial class SignalName : Window.SignalName
    {
        public static readonly StringName PopupHide = "popup_hide";
    }
}

public partial class PopupPanel : Popup
{
}

/// <summary>A menu of items; activating an item (ActivateItem) emits IdPressed and IndexPressed, as a click would.</summary>
public partial class PopupMenu : Popup
{
    private sealed class Item
    {
        public string Text = "";
        public int Id;
        public bool Checkable;
        public bool Checked;
        public bool Disabled;
        public bool Separator;
        public Variant Metadata;
    }

    private readonly List<Item> _items = new();

    public event Action<long> IdPressed { add => AddSignalHandler(SignalName.IdPressed, value); remove => RemoveSignalHandler(SignalName.IdPressed, value); }
    public event Action<long> IndexPressed { add => AddSignalHandler(SignalName.IndexPressed, value); remove => RemoveSignalHandler(SignalName.IndexPressed, value); }
    public event Action<long> IdFocused { add => AddSignalHandler(SignalName.IdFocused, value); remove => RemoveSignalHandler(SignalName.IdFocused, value); }

    public bool HideOnItemSelection { get; set; } = true;

    public bool HideOnCheckableItemSelection { get; set; } = true;

    public int ItemCount => _items.Count;

    public void AddItem(string label, int id = -1, Key accel = Key.None) => _items.Add(new Item { Text = label, Id = id < 0 ? _items.Count : id });

    public void AddCheckItem(string label, int id = -1, Key accel = Key.None) =>
        _items.Add(new Item { Text = label, Id = id < 0 ? _items.Count : id, Checkable = true });

    public void AddSeparator(string label = "", int id = -1) => _items.Add(new Item { Text = label, Id = id, Separator = true });

    public void Clear(bool freeSubmenus = false) => _items.Clear();

    public void RemoveItem(int index) => _items.RemoveAt(index);

    public int GetItemCount() => _items.Count;

    public string GetItemText(int index) => _items[index].Text;

    public void SetItemText(int index, string text) => _items[index].Text = text;

    public int GetItemId(int index) => _items[index].Id;

    public int GetItemIndex(int id) => _items.FindIndex(i => i.Id == id);

    public bool IsItemChecked(int index) => _items[index].Checked;

    public void SetItemChecked(int index, bool @checked) => _items[index].Checked = @checked;

    public bool IsItemDisabled(int index) => _items[index].Disabled;

    public void SetItemDisabled(int index, bool disabled) => _items[index].Disabled = disabled;

    public Variant GetItemMetadata(int index) => _items[index].Metadata;

    public void SetItemMetadata(int index, Variant metadata) => _items[index].Metadata = metadata;

    public void ActivateItem(int index)
    {
        Item item = _items[index];
        if (item.Disabled || item.Separator)
            return;
        EmitSignal(SignalName.IdPressed, (long)item.Id);
        EmitSignal(SignalName.IndexPressed, (long)index);
        if (item.Checkable ? HideOnCheckableItemSelection : HideOnItemSelection)
            Hide();
    }

    public new partial class SignalName : Popup.SignalName
    {
        public static readonly StringName IdPressed = "id_pressed";
        public static readonly StringName IndexPressed = "index_pressed";
        public static readonly StringName IdFocused = "id_focused";
    }
}

public partial class AcceptDialog : Window
{
    public event Action Confirmed { add => AddSignalHandler(SignalName.Confirmed, value); remove => RemoveSignalHandler(SignalName.Confirmed, value); }
    public event Action Canceled { add => AddSignalHandler(SignalName.Canceled, value); remove => RemoveSignalHandler(SignalName.Canceled, value); }

    public AcceptDialog()
    {
        Visible = false;
    }

    public string DialogText { get; set; } = "";

    public string OkButtonText { get; set; } = "OK";

    public bool DialogHideOnOk { get; set; } = true;

    public new partial class SignalName : Window.SignalName
    {
        public static readonly StringName Confirmed = "confirmed";
        public static readonly StringName Canceled = "canceled";
    }
}

public partial class ConfirmationDialog : AcceptDialog
{
    public string CancelButtonText { get; set; } = "Cancel";
}
