// Stand-in for the Godot engine's C# API: containers (boxes, grid, margins, center, panel, scroll, flow, tabs, split).
namespace Godot;

public partial class Container : Control
{
    public const long NotificationPreSortChildren = 50;
    public const long NotificationSortChildren = 51;

    public Container()
    {
        MouseFilter = MouseFilterEnum.Pass;
    }

    public event Action PreSortChildren { add => AddSignalHandler(SignalName.PreSortChildren, value); remove => RemoveSignalHandler(SignalName.PreSortChildren, value); }
    public event Action SortChildren { add => AddSignalHandler(SignalName.SortChildren, value); remove => RemoveSignalHandler(SignalName.SortChildren, value); }

    /// <summary>Asks for a sort: the children keep their values (nothing is laid out), SortChildren is emitted at the end of the frame.</summary>
    public void QueueSort() => SceneTree.EnqueueDeferred(() =>
    {
        if (IsInstanceValid(this) && IsInsideTree())
        {
            _Notification((int)NotificationPreSortChildren);
            EmitSignal(SignalName.PreSortChildren);
            _Notification((int)NotificationSortChildren);
            EmitSignal(SignalName.SortChildren);
        }
    });

    public void FitChildInRect(Control child, Rect2 rect)
    {
        child.Position = rect.Position;
        child.Size = rect.Size;
    }

    public virtual int[] _GetAllowedSizeFlagsHorizontal() => System.Array.Empty<int>();

    public virtual int[] _GetAllowedSizeFlagsVertical() => System.Array.Empty<int>();

    public new partial class SignalName : Control.SignalName
    {
        public static readonly StringName PreSortChildren = "pre_sort_children";
        public static readonly StringName SortChildren = "sort_children";
    }
}

public partial class BoxContainer : Container
{
    public enum AlignmentMode : long
    {
        Begin = 0,
        Center = 1,
        End = 2,
    }

    public AlignmentMode Alignment { get; set; }

    public bool Vertical { get; set; }

    public Control AddSpacer(bool begin)
    {
        var spacer = new Control { SizeFlagsHorizontal = SizeFlags.ExpandFill, SizeFlagsVertical = SizeFlags.ExpandFill };
        AddChild(spacer);
        if (begin)
            MoveChild(spacer, 0);
        return spacer;
    }
}

public partial class VBoxContainer : BoxContainer
{
    public VBoxContainer() => Vertical = true;
}

public partial class HBoxContainer : BoxContainer
{
}

public partial class GridContainer : Container
{
    public int Columns { get; set; } = 1;
}

public partial class MarginContainer : Container
{
}

public partial class CenterContainer : Container
{
    public bool UseTopLeft { get; set; }
}

public partial class PanelContainer : Container
{
    public PanelContainer()
    {
        MouseFilter = MouseFilterEnum.Stop;
    }
}

public partial class FlowContainer : Container
{
    public enum AlignmentMode : long
    {
        Begin = 0,
        Center = 1,
        End = 2,
    }

    public enum LastWrapAlignmentMode : long
    {
        Inherit = 0,
        Begin = 1,
        Center = 2,
        End = 3,
    }

    public AlignmentMode Alignment { get; set; }

    public LastWrapAlignmentMode LastWrapAlignment { get; set; }

    public bool Vertical { get; set; }

    public bool ReverseFill { get; set; }

    public int GetLineCount() => GetChildCount() > 0 ? 1 : 0;
}

public partial class HFlowContainer : FlowContainer
{
}

public partial class VFlowContainer : FlowContainer
{
    public VFlowContainer() => Vertical = true;
}

public partial class SplitContainer : Container
{
    public int SplitOffset { get; set; }

    public bool Collapsed { get; set; }

    public bool Vertical { get; set; }

    public void ClampSplitOffset()
    {
    }
}

public partial class HSplitContainer : SplitContainer
{
}

public partial class VSplitContainer : SplitContainer
{
    public VSplitContainer() => Vertical = true;
}

/// <summary>Scrolls its child: the scroll values are kept and clamped to what the child's size allows.</summary>
public partial class ScrollContainer : Container
{
    public enum ScrollMode : long
    {
        Disabled = 0,
        Auto = 1,
        ShowAlways = 2,
        ShowNever = 3,
        Reserve = 4,
    }

    private readonly HScrollBar _hScrollBar = new() { Name = "_h_scroll" };
    private readonly VScrollBar _vScrollBar = new() { Name = "_v_scroll" };

    public ScrollContainer()
    {
        MouseFilter = MouseFilterEnum.Stop;
        _hScrollBar.Step = 0;
        _vScrollBar.Step = 0;
    }

    public event Action ScrollStarted { add => AddSignalHandler(SignalName.ScrollStarted, value); remove => RemoveSignalHandler(SignalName.ScrollStarted, value); }
    public event Action ScrollEnded { add => AddSignalHandler(SignalName.ScrollEnded, value); remove => RemoveSignalHandler(SignalName.ScrollEnded, value); }

    public bool FollowFocus { get; set; }

    public ScrollMode HorizontalScrollMode { get; set; } = ScrollMode.Auto;

    public ScrollMode VerticalScrollMode { get; set; } = ScrollMode.Auto;

    public int ScrollDeadzone { get; set; }

    public float ScrollHorizontalCustomStep { get; set; } = -1f;

    public float ScrollVerticalCustomStep { get; set; } = -1f;

    public bool DrawFocusBorder { get; set; }

    public int ScrollHorizontal
    {
        get => (int)_hScrollBar.Value;
        set
        {
            UpdateScrollRange();
            _hScrollBar.Value = value;
        }
    }

    public int ScrollVertical
    {
        get => (int)_vScrollBar.Value;
        set
        {
            UpdateScrollRange();
            _vScrollBar.Value = value;
        }
    }

    private void UpdateScrollRange()
    {
        Vector2 content = Vector2.Zero;
        foreach (Node child in Children)
        {
            if (child is Control control)
                content = content.Max(control.Size.Max(control.GetCombinedMinimumSize()));
        }
        _hScrollBar.MaxValue = Math.Max(content.X, Size.X);
        _hScrollBar.Page = Size.X;
        _vScrollBar.MaxValue = Math.Max(content.Y, Size.Y);
        _vScrollBar.Page = Size.Y;
    }

    public void SetVScroll(int value) => ScrollVertical = value;

    public int GetVScroll() => ScrollVertical;

    public void SetHScroll(int value) => ScrollHorizontal = value;

    public int GetHScroll() => ScrollHorizontal;

    public HScrollBar GetHScrollBar() => _hScrollBar;

    public VScrollBar GetVScrollBar() => _vScrollBar;

    public void EnsureControlVisible(Control control)
    {
        if (!IsAncestorOf(control))
            return;
        Vector2 offset = control.GlobalPosition - GlobalPosition;
        if (offset.Y < 0)
            ScrollVertical += (int)offset.Y;
        else if (offset.Y + control.Size.Y > Size.Y)
            ScrollVertical += (int)(offset.Y + control.Size.Y - Size.Y);
    }

    public new partial class PropertyName : Container.PropertyName
    {
        public static readonly StringName ScrollVertical = "scroll_vertical";
        public static readonly StringName ScrollHorizontal = "scroll_horizontal";
    }

    public new partial class SignalName : Container.SignalName
    {
        public static readonly StringName ScrollStarted = "scroll_started";
        public static readonly StringName ScrollEnded = "scroll_ended";
    }
}

/// <summary>Shows one child control at a time; the tab titles are the children's names unless set.</summary>
public partial class TabContainer : Container
{
    private readonly TabBar _tabBar = new() { Name = "_tab_bar" };
    private readonly Dictionary<Control, string> _titles = new();
    private readonly HashSet<Control> _hidden = new();
    private readonly HashSet<Control> _disabled = new();
    private readonly Dictionary<Control, Texture2D> _icons = new();
    private int _current = -1;

    public TabContainer()
    {
        FocusMode = FocusModeEnum.All;
        ChildOrderChanged += Refresh;
    }

    public event Action<long> TabChanged { add => AddSignalHandler(SignalName.TabChanged, value); remove => RemoveSignalHandler(SignalName.TabChanged, value); }
    public event Action<long> TabSelected { add => AddSignalHandler(SignalName.TabSelected, value); remove => RemoveSignalHandler(SignalName.TabSelected, value); }
    public event Action<long> TabClicked { add => AddSignalHandler(SignalName.TabClicked, value); remove => RemoveSignalHandler(SignalName.TabClicked, value); }
    public event Action<long> TabButtonPressed { add => AddSignalHandler(SignalName.TabButtonPressed, value); remove => RemoveSignalHandler(SignalName.TabButtonPressed, value); }

    public bool TabsVisible { get; set; } = true;

    public bool AllTabsInFront { get; set; }

    public bool DragToRearrangeEnabled { get; set; }

    public bool UseHiddenTabsForMinSize { get; set; }

    public bool DeselectEnabled { get; set; }

    public TabBar.AlignmentMode TabAlignment { get; set; }

    public FocusModeEnum TabFocusMode { get; set; } = FocusModeEnum.All;

    private List<Control> Tabs => Children.OfType<Control>().Where(c => c != _tabBar).ToList();

    public int CurrentTab
    {
        get => _current;
        set
        {
            List<Control> tabs = Tabs;
            if (value < -1 || value >= tabs.Count)
                return;
            bool changed = value != _current;
            _current = value;
            for (int i = 0; i < tabs.Count; i++)
                tabs[i].Visible = i == _current;
            _tabBar.SetCurrentNoSignal(value);
            EmitSignal(SignalName.TabSelected, (long)value);
            if (changed)
                EmitSignal(SignalName.TabChanged, (long)value);
        }
    }

    public int PreviousTab { get; private set; } = -1;

    private void Refresh()
    {
        if (!IsInstanceValid(this))
            return;
        List<Control> tabs = Tabs;
        _tabBar.TabCount = tabs.Count;
        for (int i = 0; i < tabs.Count; i++)
            _tabBar.SetTabTitle(i, GetTabTitle(i));
        if (_current >= tabs.Count)
            _current = tabs.Count - 1;
        if (_current < 0 && tabs.Count > 0)
            _current = 0;
        for (int i = 0; i < tabs.Count; i++)
            tabs[i].Visible = i == _current;
    }

    public int GetTabCount() => Tabs.Count;

    public Control GetCurrentTabControl() => _current >= 0 && _current < Tabs.Count ? Tabs[_current] : null!;

    public Control GetTabControl(int tabIdx) => Tabs[tabIdx];

    public int GetTabIdxFromControl(Control control) => Tabs.IndexOf(control);

    public TabBar GetTabBar() => _tabBar;

    public void SetTabTitle(int tabIdx, string title)
    {
        _titles[Tabs[tabIdx]] = title;
        _tabBar.SetTabTitle(tabIdx, title);
    }

    public string GetTabTitle(int tabIdx) => _titles.TryGetValue(Tabs[tabIdx], out string? title) ? title : Tabs[tabIdx].Name;

    public void SetTabIcon(int tabIdx, Texture2D icon) => _icons[Tabs[tabIdx]] = icon;

    public Texture2D? GetTabIcon(int tabIdx) => _icons.TryGetValue(Tabs[tabIdx], out Texture2D? icon) ? icon : null;

    public void SetTabHidden(int tabIdx, bool hidden)
    {
        if (hidden)
            _hidden.Add(Tabs[tabIdx]);
        else
            _hidden.Remove(Tabs[tabIdx]);
    }

    public bool IsTabHidden(int tabIdx) => _hidden.Contains(Tabs[tabIdx]);

    public void SetTabDisabled(int tabIdx, bool disabled)
    {
        if (disabled)
            _disabled.Add(Tabs[tabIdx]);
        else
            _disabled.Remove(Tabs[tabIdx]);
    }

    public bool IsTabDisabled(int tabIdx) => _disabled.Contains(Tabs[tabIdx]);

    public void SetTabMetadata(int tabIdx, Variant metadata) => _tabBar.SetTabMetadata(tabIdx, metadata);

    public Variant GetTabMetadata(int tabIdx) => _tabBar.GetTabMetadata(tabIdx);

    private bool Selectable(int idx) => !IsTabHidden(idx) && !IsTabDisabled(idx);

    public bool SelectNextAvailable()
    {
        int count = GetTabCount();
        for (int i = 1; i < count; i++)
        {
            int idx = (_current + i) % count;
            if (Selectable(idx))
            {
                CurrentTab = idx;
                return true;
            }
        }
        return false;
    }

    public bool SelectPreviousAvailable()
    {
        int count = GetTabCount();
        for (int i = 1; i < count; i++)
        {
            int idx = (_current - i + count) % count;
            if (Selectable(idx))
            {
                CurrentTab = idx;
                return true;
            }
        }
        return false;
    }

    public new partial class PropertyName : Container.PropertyName
    {
        public static readonly StringName CurrentTab = "current_tab";
    }

    public new partial class SignalName : Container.SignalName
    {
        public static readonly StringName TabChanged = "tab_changed";
        public static readonly StringName TabSelected = "tab_selected";
        public static readonly StringName TabClicked = "tab_clicked";
        public static readonly StringName TabButtonPressed = "tab_button_pressed";
    }
}

public partial class TabBar : Control
{
    public enum AlignmentMode : long
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    private sealed class Tab
    {
        public string Title = "";
        public bool Disabled;
        public bool Hidden;
        public Variant Metadata;
    }

    private readonly List<Tab> _tabs = new();
    private int _current = -1;

    public TabBar()
    {
        FocusMode = FocusModeEnum.All;
    }

    public event Action<long> TabChanged { add => AddSignalHandler(SignalName.TabChanged, value); remove => RemoveSignalHandler(SignalName.TabChanged, value); }
    public event Action<long> TabSelected { add => AddSignalHandler(SignalName.TabSelected, value); remove => RemoveSignalHandler(SignalName.TabSelected, value); }
    public event Action<long> TabClicked { add => AddSignalHandler(SignalName.TabClicked, value); remove => RemoveSignalHandler(SignalName.TabClicked, value); }

    public int TabCount
    {
        get => _tabs.Count;
        set
        {
            while (_tabs.Count > value)
                _tabs.RemoveAt(_tabs.Count - 1);
            while (_tabs.Count < value)
                _tabs.Add(new Tab());
            if (_current >= _tabs.Count)
                _current = _tabs.Count - 1;
        }
    }

    public int CurrentTab
    {
        get => _current;
        set
        {
            if (value < -1 || value >= _tabs.Count)
                return;
            bool changed = value != _current;
            _current = value;
            EmitSignal(SignalName.TabSelected, (long)value);
            if (changed)
                EmitSignal(SignalName.TabChanged, (long)value);
        }
    }

    internal void SetCurrentNoSignal(int value) => _current = value;

    public AlignmentMode TabAlignment { get; set; }

    public bool ClipTabs { get; set; } = true;

    public void AddTab(string title = "", Texture2D? icon = null) => _tabs.Add(new Tab { Title = title });

    public void RemoveTab(int tabIdx) => _tabs.RemoveAt(tabIdx);

    public void ClearTabs()
    {
        _tabs.Clear();
        _current = -1;
    }

    public int GetTabCount() => _tabs.Count;

    public void SetTabTitle(int tabIdx, string title) => _tabs[tabIdx].Title = title;

    public string GetTabTitle(int tabIdx) => _tabs[tabIdx].Title;

    public void SetTabDisabled(int tabIdx, bool disabled) => _tabs[tabIdx].Disabled = disabled;

    public bool IsTabDisabled(int tabIdx) => _tabs[tabIdx].Disabled;

    public void SetTabHidden(int tabIdx, bool hidden) => _tabs[tabIdx].Hidden = hidden;

    public bool IsTabHidden(int tabIdx) => _tabs[tabIdx].Hidden;

    public void SetTabMetadata(int tabIdx, Variant metadata) => _tabs[tabIdx].Metadata = metadata;

    public Variant GetTabMetadata(int tabIdx) => _tabs[tabIdx].Metadata;

    public new partial class SignalName : Control.SignalName
    {
        public static readonly StringName TabChanged = "tab_changed";
        public static readonly StringName TabSelected = "tab_selected";
        public static readonly StringName TabClicked = "tab_clicked";
    }
}
