// Stand-in for the Godot engine's C# API: Control, the base of UI nodes (focus and keyboard navigation, layout values, theme overrides).
namespace Godot;

public partial class Control : CanvasItem
{
    public enum FocusModeEnum : long
    {
        None = 0,
        All = 2,
    }

    public enum MouseFilterEnum : long
    {
        Stop = 0,
        Pass = 1,
        Ignore = 2,
    }

    [Flags]
    public enum SizeFlags : long
    {
        Fill = 1,
        Expand = 2,
        ExpandFill = 3,
        ShrinkCenter = 4,
        ShrinkEnd = 8,
    }

    public enum GrowDirection : long
    {
        Begin = 0,
        End = 1,
        Both = 2,
    }

    public enum CursorShape : long
    {
        Ibeam = 1,
    }

    public const long NotificationResized = 40;
    public const long NotificationFocusEnter = 43;
    public const long NotificationFocusExit = 44;

    private Vector2 _size;
    private Vector2 _customMinimumSize;
    private readonly Dictionary<StringName, Color> _colorOverrides = new();
    private readonly Dictionary<StringName, int> _constantOverrides = new();
    private readonly Dictionary<StringName, int> _fontSizeOverrides = new();
    private readonly Dictionary<StringName, Font> _fontOverrides = new();
    private readonly Dictionary<StringName, StyleBox> _styleboxOverrides = new();

    public event Action FocusEntered { add => AddSignalHandler(SignalName.FocusEntered, value); remove => RemoveSignalHandler(SignalName.FocusEntered, value); }
    public event Action FocusExited { add => AddSignalHandler(SignalName.FocusExited, value); remove => RemoveSignalHandler(SignalName.FocusExited, value); }
    public event Action MouseEntered { add => AddSignalHandler(SignalName.MouseEntered, value); remove => RemoveSignalHandler(SignalName.MouseEntered, value); }
    public event Action MouseExited { add => AddSignalHandler(SignalName.MouseExited, value); remove => RemoveSignalHandler(SignalName.MouseExited, value); }
    public event Action Resized { add => AddSignalHandler(SignalName.Resized, value); remove => RemoveSignalHandler(SignalName.Resized, value); }

    /// <summary>
    /// Only stored here: setting None keeps any focus the control already holds, where Godot
    /// releases it.
    /// </summary>
    public FocusModeEnum FocusMode { get; set; }

    public MouseFilterEnum MouseFilter { get; set; }

    public CursorShape MouseDefaultCursorShape { get; set; }

    public bool ClipContents { get; set; }

    public Theme? Theme { get; set; }

    public NodePath FocusNeighborLeft { get; set; } = new();

    public NodePath FocusNeighborTop { get; set; } = new();

    public NodePath FocusNeighborRight { get; set; } = new();

    public NodePath FocusNeighborBottom { get; set; } = new();

    public NodePath FocusNext { get; set; } = new();

    public NodePath FocusPrevious { get; set; } = new();

    // Layout, as in Godot: the rect follows the anchors (fractions of the parent's area) plus the offsets, grown
    // to the minimum size; setting Position or Size moves the offsets. Containers place their children (Layout.cs).

    private readonly float[] _anchors = new float[4];
    private readonly float[] _offsets = new float[4];
    private Vector2 _position;

    public Vector2 Position
    {
        get => _position;
        set
        {
            ComputeOffsets(new Rect2(value, _size));
            UpdateRect();
        }
    }

    public Vector2 Size
    {
        get => _size;
        set
        {
            Vector2 size = value.Max(GetCombinedMinimumSize());
            ComputeOffsets(new Rect2(_position, size));
            UpdateRect();
        }
    }

    public Vector2 GlobalPosition
    {
        // Adds up positions and ignores Scale, Rotation, PivotOffset and any parent that is not a
        // Control, where Godot takes the origin of the full global transform.
        get => CanvasGlobalPosition;
        set => Position = value - (CanvasGlobalPosition - _position);
    }

    /// <summary>Where the control sits on its canvas (the stand-in's sum of the positions above it).</summary>
    private Vector2 CanvasGlobalPosition =>
        (GetParent() is Control parent && !TopLevel ? parent.GlobalPosition : Vector2.Zero) + _position;

    public Vector2 Scale { get; set; } = Vector2.One;

    public float Rotation { get; set; }

    public Vector2 PivotOffset { get; set; }

    /// <summary>The pivot as a fraction of the size, added to PivotOffset (Godot 4.5).</summary>
    public Vector2 PivotOffsetRatio { get; set; }

    public Vector2 CustomMinimumSize
    {
        get => _customMinimumSize;
        set
        {
            if (_customMinimumSize == value)
                return;
            _customMinimumSize = value;
            UpdateMinimumSize();
        }
    }

    public SizeFlags SizeFlagsHorizontal
    {
        get => _sizeFlagsHorizontal;
        set
        {
            // The signal and the parent's re-sort happen even when the value is unchanged, where
            // Godot returns early.
            _sizeFlagsHorizontal = value;
            EmitSignal(SignalName.SizeFlagsChanged);
            (GetParent() as Container)?.QueueSort();
        }
    }

    public SizeFlags SizeFlagsVertical
    {
        get => _sizeFlagsVertical;
        set
        {
            // As with the horizontal flags, this runs even for an unchanged value.
            _sizeFlagsVertical = value;
            EmitSignal(SignalName.SizeFlagsChanged);
            (GetParent() as Container)?.QueueSort();
        }
    }

    private SizeFlags _sizeFlagsHorizontal = SizeFlags.Fill;
    private SizeFlags _sizeFlagsVertical = SizeFlags.Fill;

    /// <summary>
    /// Only stored here: no size_flags_changed is emitted, unlike Godot.
    /// </summary>
    public float SizeFlagsStretchRatio { get; set; } = 1f;

    public float OffsetRight { get => _offsets[2]; set => SetOffset(Side.Right, value); }

    public GrowDirection GrowHorizontal { get; set; } = GrowDirection.End;

    public GrowDirection GrowVertical { get; set; } = GrowDirection.End;

    /// <summary>The area the anchors refer to: the parent control's, else the viewport's (nothing outside a tree).</summary>
    private Rect2 ParentAnchorableRect()
    {
        if (!IsInsideTree())
            return new Rect2();
        if (GetParent() is Control parent && !TopLevel)
            return new Rect2(Vector2.Zero, parent.Size);
        return GetViewport()?.GetVisibleRect() ?? new Rect2();
    }

    private void ComputeOffsets(Rect2 rect)
    {
        Vector2 parent = ParentAnchorableRect().Size;
        _offsets[0] = rect.Position.X - _anchors[0] * parent.X;
        _offsets[1] = rect.Position.Y - _anchors[1] * parent.Y;
        _offsets[2] = rect.Position.X + rect.Size.X - _anchors[2] * parent.X;
        _offsets[3] = rect.Position.Y + rect.Size.Y - _anchors[3] * parent.Y;
    }

    /// <summary>Works out the rect from the anchors, offsets and minimum size; a new size is passed on to the children.</summary>
    internal void UpdateRect()
    {
        Vector2 parent = ParentAnchorableRect().Size;
        var position = new Vector2(_anchors[0] * parent.X + _offsets[0], _anchors[1] * parent.Y + _offsets[1]);
        var size = new Vector2(_anchors[2] * parent.X + _offsets[2], _anchors[3] * parent.Y + _offsets[3]) - position;
        Vector2 minimum = GetCombinedMinimumSize();
        if (size.X < minimum.X)
        {
            position.X += GrowHorizontal switch { GrowDirection.Begin => size.X - minimum.X, GrowDirection.Both => 0.5f * (size.X - minimum.X), _ => 0f };
            size.X = minimum.X;
        }
        if (size.Y < minimum.Y)
        {
            position.Y += GrowVertical switch { GrowDirection.Begin => size.Y - minimum.Y, GrowDirection.Both => 0.5f * (size.Y - minimum.Y), _ => 0f };
            size.Y = minimum.Y;
        }
        bool resized = size != _size;
        _position = position;
        _size = size;
        if (!resized)
            return;
        _Notification((int)NotificationResized);
        EmitSignal(SignalName.Resized);
        OnResized();
    }

    /// <summary>The stand-in's hook after the size changed: children follow their anchors, a container re-sorts.</summary>
    private protected virtual void OnResized()
    {
        foreach (Node child in Children)
        {
            if (child is Control control && !control.TopLevel)
                control.UpdateRect();
        }
    }

    public Vector2 GetSize() => Size;

    /// <summary>
    /// keepOffsets is ignored and the offsets always move, where Godot with true keeps the offsets
    /// and moves the anchors.
    /// </summary>
    public void SetGlobalPosition(Vector2 position, bool keepOffsets = false) => GlobalPosition = position;

    public Rect2 GetRect() => new(Position, Size);

    public void SetRect(Rect2 rect)
    {
        ComputeOffsets(new Rect2(rect.Position, rect.Size.Max(GetCombinedMinimumSize())));
        UpdateRect();
    }

    public Rect2 GetGlobalRect() => new(GlobalPosition, Size);

    public virtual Vector2 _GetMinimumSize() => Vector2.Zero;

    /// <summary>The control's own minimum size (a container's from its children).</summary>
    public Vector2 GetMinimumSize() => _GetMinimumSize().Max(OwnMinimumSize());

    /// <summary>The stand-in's minimum size of an engine control (text, texture, children of a container).</summary>
    private protected virtual Vector2 OwnMinimumSize() => Vector2.Zero;

    public Vector2 GetCombinedMinimumSize() => _customMinimumSize.Max(GetMinimumSize());

    /// <summary>The minimum size may have changed: the rect is grown to it, a parent container re-sorts.</summary>
    public void UpdateMinimumSize()
    {
        // The signal goes out at once on every call, where Godot defers it and emits it only when
        // the combined minimum size has changed.
        EmitSignal(SignalName.MinimumSizeChanged);
        if (GetParent() is Container container && !TopLevel)
        {
            container.UpdateMinimumSize();
            container.QueueSort();
        }
        else if (IsInsideTree())
            UpdateRect();
    }

    public void SetOffset(Side side, float offset)
    {
        _offsets[(int)side] = offset;
        UpdateRect();
    }

    private protected override void OnEnterTree()
    {
        base.OnEnterTree();
        UpdateRect();
    }

    // Focus.

    /// <summary>Focuses the control (hideFocus, as in Godot 4.5, only hides the focus style).</summary>
    public void GrabFocus(bool hideFocus = false)
    {
        // hideFocus is ignored, and a control outside a tree or with FocusMode None is skipped
        // silently, where Godot reports an error.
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

    private protected override void OnVisibilityChanged()
    {
        if (GetParent() is Container container && !TopLevel)
        {
            container.UpdateMinimumSize();
            container.QueueSort();
        }
        if (!Visible && IsInsideTree() && GetViewport().GuiGetFocusOwner() is { } focus && (focus == this || IsAncestorOf(focus)))
            GetViewport().GuiReleaseFocus();
        base.OnVisibilityChanged();
    }

    /// <summary>The controls that keyboard navigation can focus, in tree order.</summary>
    internal static IEnumerable<Control> FocusableControls(Node root)
    {
        foreach (Node child in root.Children)
        {
            if (child is CanvasItem { Visible: false } or CanvasLayer { Visible: false } or Viewport)
                continue;
            if (child is Control { FocusMode: FocusModeEnum.All } control && control.IsFocusable())
                yield return control;
            foreach (Control found in FocusableControls(child))
                yield return found;
        }
    }

    private protected virtual bool IsFocusable() => true;

    /// <summary>
    /// FocusNext and FocusPrevious are not read here (NavigateFocus reads them itself), whereas
    /// Godot's FindNextValidFocus and FindPrevValidFocus follow a set path first.
    /// </summary>
    public Control? FindNextValidFocus() => FindValidFocus(1);

    public Control? FindPrevValidFocus() => FindValidFocus(-1);

    private Control? FindValidFocus(int step)
    {
        List<Control> controls = FocusableControls(GetViewport()).ToList();
        if (controls.Count == 0)
            return null;
        int index = controls.IndexOf(this);
        if (index < 0)
            return controls[0];
        return controls[(index + step + controls.Count) % controls.Count];
    }

    public Control? FindValidFocusNeighbor(Side side)
    {
        NodePath path = side switch
        {
            Side.Left => FocusNeighborLeft,
            Side.Top => FocusNeighborTop,
            Side.Right => FocusNeighborRight,
            _ => FocusNeighborBottom,
        };
        if (!path.IsEmpty && GetNodeOrNull<Control>(path) is { } neighbor)
            return neighbor;
        // With no neighbor set, this steps through tree order: back for left and top, forward for
        // right and bottom. Godot instead searches by geometry for the nearest focusable control
        // on that side.
        return side is Side.Left or Side.Top ? FindPrevValidFocus() : FindNextValidFocus();
    }

    /// <summary>Moves focus for ui_focus_next/prev and the ui directions, as the GUI does with keys and pads.</summary>
    internal bool NavigateFocus(InputEvent @event)
    {
        Control? next = null;
        if (@event.IsAction("ui_focus_prev", true) || (@event is InputEventKey { Keycode: Key.Tab, ShiftPressed: true }))
            next = !FocusPrevious.IsEmpty ? GetNodeOrNull<Control>(FocusPrevious) : FindPrevValidFocus();
        else if (@event.IsAction("ui_focus_next"))
            next = !FocusNext.IsEmpty ? GetNodeOrNull<Control>(FocusNext) : FindNextValidFocus();
        else if (@event.IsAction("ui_up"))
            next = FindValidFocusNeighbor(Side.Top);
        else if (@event.IsAction("ui_down"))
            next = FindValidFocusNeighbor(Side.Bottom);
        else if (@event.IsAction("ui_left"))
            next = FindValidFocusNeighbor(Side.Left);
        else if (@event.IsAction("ui_right"))
            next = FindValidFocusNeighbor(Side.Right);
        if (next == null)
            return false;
        next.GrabFocus();
        return true;
    }

    // GUI input.

    public virtual void _GuiInput(InputEvent @event)
    {
    }

    public void AcceptEvent()
    {
        if (IsInsideTree())
            GetViewport().SetInputAsHandled();
    }

    /// <summary>The control's own handling of an event while it has focus (a button presses, a line edit types); true if used.</summary>
    internal virtual bool BuiltInGuiInput(InputEvent @event) => false;

    // Theme overrides: kept and read back.

    public void AddThemeColorOverride(StringName name, Color color) => _colorOverrides[name] = color;

    public void AddThemeConstantOverride(StringName name, int constant) => _constantOverrides[name] = constant;

    public void AddThemeFontSizeOverride(StringName name, int fontSize) => _fontSizeOverrides[name] = fontSize;

    public void AddThemeStyleboxOverride(StringName name, StyleBox stylebox) => _styleboxOverrides[name] = stylebox;

    /// <summary>The override, else the nearest theme above that has the item, else the default.</summary>
    private T ThemeItem<T>(Func<Control, (bool, T)> own, Func<Theme, (bool, T)> fromTheme, T fallback)
    {
        for (Node? n = this; n != null; n = n.GetParent())
        {
            if (n is not Control control)
                continue;
            var (found, value) = n == this ? own(control) : (false, default!);
            if (found)
                return value;
            if (control.Theme != null && fromTheme(control.Theme) is (true, var themed))
                return themed;
        }
        return fallback;
    }

    private StringName ThemeType(StringName themeType) => themeType.IsEmpty ? GetClass() : themeType;

    /// <summary>
    /// Overrides are used whatever themeType is asked for, where Godot uses them only for an empty
    /// type, the control's class or its type variation. Themes are asked only for the one type
    /// name, not for the parent classes that Godot also tries.
    /// </summary>
    public Color GetThemeColor(StringName name, StringName? themeType = null) => ThemeItem(
        c => (c._colorOverrides.TryGetValue(name, out Color v), v),
        t => (t.HasColor(name, ThemeType(themeType ?? "")), t.GetColor(name, ThemeType(themeType ?? ""))),
        new Color(1, 1, 1, 1));

    public int GetThemeFontSize(StringName name, StringName? themeType = null) => ThemeItem(
        c => (c._fontSizeOverrides.TryGetValue(name, out int v), v),
        t => (t.HasFontSize(name, ThemeType(themeType ?? "")), t.GetFontSize(name, ThemeType(themeType ?? ""))),
        ThemeDB.FallbackFontSize);

    public Font GetThemeFont(StringName name, StringName? themeType = null) => ThemeItem(
        c => (c._fontOverrides.TryGetValue(name, out Font? v), v!),
        t => (t.HasFont(name, ThemeType(themeType ?? "")), t.GetFont(name, ThemeType(themeType ?? ""))),
        ThemeDB.FallbackFont);

    /// <summary>A theme constant, with the default theme's value when no theme sets it.</summary>
    internal int ThemeConstant(StringName name, int fallback) => ThemeItem(
        c => (c._constantOverrides.TryGetValue(name, out int v), v),
        t => (t.HasConstant(name, GetClass()), t.GetConstant(name, GetClass())),
        fallback);

    public new partial class MethodName : CanvasItem.MethodName
    {
        public static readonly StringName GrabFocus = "grab_focus";
    }

    public new partial class PropertyName : CanvasItem.PropertyName
    {
        public static readonly StringName Size = "size";
        public static readonly StringName GlobalPosition = "global_position";
    }

    public new partial class SignalName : CanvasItem.SignalName
    {
        public static readonly StringName FocusEntered = "focus_entered";
        public static readonly StringName FocusExited = "focus_exited";
        public static readonly StringName MouseEntered = "mouse_entered";
        public static readonly StringName MouseExited = "mouse_exited";
        public static readonly StringName Resized = "resized";
        public static readonly StringName MinimumSizeChanged = "minimum_size_changed";
        public static readonly StringName SizeFlagsChanged = "size_flags_changed";
        public static readonly StringName GuiInput = "gui_input";
    }
}
