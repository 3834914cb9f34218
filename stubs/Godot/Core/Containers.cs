// Stand-in for the Godot engine's C# API: containers (boxes, grid, margins, center, panel, scroll, flow, tabs, split).
namespace Godot;

public partial class Container : Control
{
    public const long NotificationPreSortChildren = 50;
    public const long NotificationSortChildren = 51;

    private bool _sortQueued;

    public Container()
    {
        MouseFilter = MouseFilterEnum.Pass;
        ChildOrderChanged += () =>
        {
            UpdateMinimumSize();
            QueueSort();
        };
    }

    /// <summary>Asks for the children to be placed; as in Godot, it happens with the frame's deferred calls.</summary>
    public void QueueSort()
    {
        if (_sortQueued || !IsInsideTree())
            return;
        _sortQueued = true;
        SceneTree.EnqueueDeferred(() =>
        {
            _sortQueued = false;
            if (!IsInstanceValid(this) || !IsInsideTree())
                return;
            _Notification((int)NotificationPreSortChildren);
            EmitSignal(SignalName.PreSortChildren);
            Sort();
            _Notification((int)NotificationSortChildren);
            EmitSignal(SignalName.SortChildren);
        });
    }

    /// <summary>Places the children in the container's rect (each kind of container its own way).</summary>
    private protected virtual void Sort()
    {
    }

    /// <summary>The children a container places: visible controls that are not top level.</summary>
    private protected IEnumerable<Control> SortableChildren() =>
        Children.OfType<Control>().Where(c => c.Visible && !c.TopLevel);

    /// <summary>Puts a child in the rect: a child that doesn't fill an axis keeps its minimum size there, aligned by its flags.</summary>
    public void FitChildInRect(Control child, Rect2 rect)
    {
        Vector2 minimum = child.GetCombinedMinimumSize();
        Vector2 position = rect.Position;
        Vector2 size = rect.Size;
        if ((child.SizeFlagsHorizontal & SizeFlags.Fill) == 0)
        {
            size.X = minimum.X;
            // ShrinkEnd and ShrinkCenter are read the same way in every layout direction here;
            // Godot swaps begin and end on the horizontal axis for a right-to-left layout.
            if ((child.SizeFlagsHorizontal & SizeFlags.ShrinkEnd) != 0)
                position.X += rect.Size.X - minimum.X;
            else if ((child.SizeFlagsHorizontal & SizeFlags.ShrinkCenter) != 0)
                position.X += MathF.Floor((rect.Size.X - minimum.X) / 2);
        }
        if ((child.SizeFlagsVertical & SizeFlags.Fill) == 0)
        {
            size.Y = minimum.Y;
            if ((child.SizeFlagsVertical & SizeFlags.ShrinkEnd) != 0)
                position.Y += rect.Size.Y - minimum.Y;
            else if ((child.SizeFlagsVertical & SizeFlags.ShrinkCenter) != 0)
                position.Y += MathF.Floor((rect.Size.Y - minimum.Y) / 2);
        }
        child.Rotation = 0;
        child.Scale = Vector2.One;
        child.SetRect(new Rect2(position, size));
    }

    /// <summary>The largest minimum size of the sortable children.</summary>
    private protected Vector2 LargestChildMinimum() =>
        SortableChildren().Aggregate(Vector2.Zero, (max, c) => max.Max(c.GetCombinedMinimumSize()));

    private protected override void OnEnterTree()
    {
        base.OnEnterTree();
        QueueSort();
    }

    private protected override void OnResized() => QueueSort();

    public new partial class SignalName : Control.SignalName
    {
        public static readonly StringName PreSortChildren = "pre_sort_children";
        public static readonly StringName SortChildren = "sort_children";
    }
}

public partial class BoxContainer : Container
{
    /// <summary>
    /// Godot's Begin (0) has no named member here; the default value 0 still falls to the start
    /// alignment in Sort.
    /// </summary>
    public enum AlignmentMode : long
    {
        Center = 1,
        End = 2,
    }

    public AlignmentMode Alignment { get; set; }

    public bool Vertical { get; set; }

    private int Separation => ThemeConstant("separation", 4);

    private protected override Vector2 OwnMinimumSize()
    {
        var minimum = Vector2.Zero;
        int count = 0;
        foreach (Control child in SortableChildren())
        {
            Vector2 size = child.GetCombinedMinimumSize();
            minimum = Vertical
                ? new Vector2(Math.Max(minimum.X, size.X), minimum.Y + size.Y)
                : new Vector2(minimum.X + size.X, Math.Max(minimum.Y, size.Y));
            count++;
        }
        int separations = Math.Max(0, count - 1) * Separation;
        return Vertical ? new Vector2(minimum.X, minimum.Y + separations) : new Vector2(minimum.X + separations, minimum.Y);
    }

    /// <summary>Godot's box layout: minimum sizes along the axis, the space left shared by the expanding children by their ratios.</summary>
    private protected override void Sort()
    {
        List<Control> children = SortableChildren().ToList();
        if (children.Count == 0)
            return;
        var minimum = new float[children.Count];
        var final = new float[children.Count];
        var stretch = new bool[children.Count];
        float stretchMin = 0, stretchAvailable = 0, ratioTotal = 0;
        for (int i = 0; i < children.Count; i++)
        {
            Vector2 size = children[i].GetCombinedMinimumSize();
            minimum[i] = Vertical ? size.Y : size.X;
            stretch[i] = ((Vertical ? children[i].SizeFlagsVertical : children[i].SizeFlagsHorizontal) & SizeFlags.Expand) != 0;
            stretchMin += minimum[i];
            if (stretch[i])
            {
                stretchAvailable += minimum[i];
                ratioTotal += children[i].SizeFlagsStretchRatio;
            }
            final[i] = minimum[i];
        }
        float length = Vertical ? Size.Y : Size.X;
        float stretchDiff = Math.Max(0, length - (children.Count - 1) * Separation - stretchMin);
        stretchAvailable += stretchDiff;
        bool stretched = false;
        while (ratioTotal > 0)
        {
            stretched = true;
            bool refit = true;
            for (int i = 0; i < children.Count; i++)
            {
                if (!stretch[i])
                    continue;
                float share = stretchAvailable * children[i].SizeFlagsStretchRatio / ratioTotal;
                if (share < minimum[i])
                {
                    stretch[i] = false;
                    ratioTotal -= children[i].SizeFlagsStretchRatio;
                    stretchAvailable -= minimum[i];
                    final[i] = minimum[i];
                    refit = false;
                    break;
                }
                final[i] = MathF.Floor(share);
            }
            if (refit)
                break;
        }
        float offset = stretched ? 0 : Alignment switch
        {
            AlignmentMode.Center => MathF.Floor(stretchDiff / 2),
            AlignmentMode.End => stretchDiff,
            _ => 0,
        };
        for (int i = 0; i < children.Count; i++)
        {
            if (i > 0)
                offset += Separation;
            float to = stretch[i] && i == children.Count - 1 ? length : offset + final[i];
            Rect2 rect = Vertical ? new Rect2(0, offset, Size.X, to - offset) : new Rect2(offset, 0, to - offset, Size.Y);
            FitChildInRect(children[i], rect);
            offset = to;
        }
    }
}

public partial class VBoxContainer : BoxContainer
{
    public VBoxContainer() => Vertical = true;
}

/// <summary>Places its children in rows of Columns cells; expanding columns and rows share the space left.</summary>
public partial class GridContainer : Container
{
    private int _columns = 1;

    public int Columns
    {
        get => _columns;
        set
        {
            // A value below 1 is clamped to 1 here; Godot reports an error and keeps the old
            // column count instead.
            _columns = Math.Max(1, value);
            UpdateMinimumSize();
            QueueSort();
        }
    }

    private (Dictionary<int, float> Widths, Dictionary<int, float> Heights, HashSet<int> ExpandColumns, HashSet<int> ExpandRows, int Count) Measure()
    {
        var widths = new Dictionary<int, float>();
        var heights = new Dictionary<int, float>();
        var expandColumns = new HashSet<int>();
        var expandRows = new HashSet<int>();
        int index = 0;
        foreach (Control child in SortableChildren())
        {
            int row = index / _columns, column = index % _columns;
            index++;
            Vector2 minimum = child.GetCombinedMinimumSize();
            widths[column] = Math.Max(widths.GetValueOrDefault(column), minimum.X);
            heights[row] = Math.Max(heights.GetValueOrDefault(row), minimum.Y);
            if ((child.SizeFlagsHorizontal & SizeFlags.Expand) != 0)
                expandColumns.Add(column);
            if ((child.SizeFlagsVertical & SizeFlags.Expand) != 0)
                expandRows.Add(row);
        }
        return (widths, heights, expandColumns, expandRows, index);
    }

    private protected override Vector2 OwnMinimumSize()
    {
        var (widths, heights, _, _, _) = Measure();
        int hSeparation = ThemeConstant("h_separation", 4), vSeparation = ThemeConstant("v_separation", 4);
        return new Vector2(widths.Values.Sum() + Math.Max(0, widths.Count - 1) * hSeparation,
            heights.Values.Sum() + Math.Max(0, heights.Count - 1) * vSeparation);
    }

    private protected override void Sort()
    {
        var (widths, heights, expandColumns, expandRows, count) = Measure();
        if (count == 0)
            return;
        int hSeparation = ThemeConstant("h_separation", 4), vSeparation = ThemeConstant("v_separation", 4);
        int columns = Math.Min(count, _columns);
        int rows = (count + _columns - 1) / _columns;
        for (int i = count; i < _columns; i++)
            expandColumns.Add(i);
        float columnExpand = Share(widths, expandColumns, Size.X - hSeparation * Math.Max(columns - 1, 0));
        float rowExpand = Share(heights, expandRows, Size.Y - vSeparation * Math.Max(rows - 1, 0));
        float x = 0, y = 0;
        int index = 0;
        foreach (Control child in SortableChildren())
        {
            int row = index / _columns, column = index % _columns;
            index++;
            if (column == 0)
            {
                x = 0;
                if (row > 0)
                    y += (expandRows.Contains(row - 1) ? rowExpand : heights[row - 1]) + vSeparation;
            }
            var size = new Vector2(expandColumns.Contains(column) ? columnExpand : widths[column],
                expandRows.Contains(row) ? rowExpand : heights[row]);
            FitChildInRect(child, new Rect2(new Vector2(x, y), size));
            x += size.X + hSeparation;
        }
    }

    /// <summary>What each expanding line gets of the space the others leave; a line too wide for its share stops expanding.</summary>
    private static float Share(Dictionary<int, float> minimums, HashSet<int> expanded, float space)
    {
        foreach (var (line, minimum) in minimums)
        {
            if (!expanded.Contains(line))
                space -= minimum;
        }
        while (expanded.Count > 0)
        {
            int widest = expanded.OrderByDescending(l => minimums.GetValueOrDefault(l)).First();
            if (expanded.All(l => space / expanded.Count >= minimums.GetValueOrDefault(l)))
                break;
            expanded.Remove(widest);
            space -= minimums.GetValueOrDefault(widest);
        }
        return expanded.Count > 0 ? MathF.Floor(space / expanded.Count) : 0;
    }
}

/// <summary>Scrolls its child: the scroll values are kept and clamped to what the child's size allows.</summary>
public partial class ScrollContainer : Container
{
    /// <summary>
    /// Only Disabled and Auto exist here; Godot also has ShowAlways and ShowNever modes.
    /// </summary>
    public enum ScrollMode : long
    {
        Disabled = 0,
        Auto = 1,
    }

    private readonly HScrollBar _hScrollBar = new() { Name = "_h_scroll" };
    private readonly VScrollBar _vScrollBar = new() { Name = "_v_scroll" };

    public ScrollContainer()
    {
        MouseFilter = MouseFilterEnum.Stop;
        _hScrollBar.Step = 0;
        _vScrollBar.Step = 0;
    }

    public bool FollowFocus { get; set; }

    public ScrollMode HorizontalScrollMode { get; set; } = ScrollMode.Auto;

    public ScrollMode VerticalScrollMode { get; set; } = ScrollMode.Auto;

    public int ScrollHorizontal
    {
        get => (int)_hScrollBar.Value;
        set
        {
            UpdateScrollRange();
            _hScrollBar.Value = value;
            QueueSort();
        }
    }

    public int ScrollVertical
    {
        get => (int)_vScrollBar.Value;
        set
        {
            UpdateScrollRange();
            _vScrollBar.Value = value;
            QueueSort();
        }
    }

    private void UpdateScrollRange()
    {
        Vector2 content = Vector2.Zero;
        foreach (Control child in SortableChildren())
            content = content.Max(child.GetCombinedMinimumSize());
        _hScrollBar.MaxValue = Math.Max(content.X, Size.X);
        _hScrollBar.Page = Size.X;
        _vScrollBar.MaxValue = Math.Max(content.Y, Size.Y);
        _vScrollBar.Page = Size.Y;
    }

    public void SetVScroll(int value) => ScrollVertical = value;

    private protected override Vector2 OwnMinimumSize()
    {
        Vector2 largest = LargestChildMinimum();
        return new Vector2(HorizontalScrollMode == ScrollMode.Disabled ? largest.X : 0, VerticalScrollMode == ScrollMode.Disabled ? largest.Y : 0);
    }

    /// <summary>The child keeps its minimum size, fills an axis that doesn't scroll (or that it expands on and fits), and moves with the scroll.</summary>
    private protected override void Sort()
    {
        UpdateScrollRange();
        foreach (Control child in SortableChildren())
        {
            Vector2 minimum = child.GetCombinedMinimumSize();
            var rect = new Rect2(new Vector2(-ScrollHorizontal, -ScrollVertical), minimum);
            if (HorizontalScrollMode == ScrollMode.Disabled || (minimum.X <= Size.X && (child.SizeFlagsHorizontal & SizeFlags.Expand) != 0))
                rect.Size = new Vector2(Math.Max(Size.X, minimum.X), rect.Size.Y);
            if (VerticalScrollMode == ScrollMode.Disabled || (minimum.Y <= Size.Y && (child.SizeFlagsVertical & SizeFlags.Expand) != 0))
                rect.Size = new Vector2(rect.Size.X, Math.Max(Size.Y, minimum.Y));
            FitChildInRect(child, rect);
        }
    }

    public new partial class PropertyName : Container.PropertyName
    {
        public static readonly StringName ScrollVertical = "scroll_vertical";
    }
}

/// <summary>Shows one child control at a time; the tab titles are the children's names unless set.</summary>
public partial class TabContainer : Container
{
    private readonly TabBar _tabBar = new() { Name = "_tab_bar" };
    private readonly Dictionary<Control, string> _titles = new();
    private readonly Dictionary<Control, Texture2D> _icons = new();
    private int _current = -1;

    public TabContainer()
    {
        FocusMode = FocusModeEnum.All;
        ChildOrderChanged += Refresh;
    }

    public event Action<long> TabChanged { add => AddSignalHandler(SignalName.TabChanged, value); remove => RemoveSignalHandler(SignalName.TabChanged, value); }

    public bool TabsVisible { get; set; } = true;

    private List<Control> Tabs => Children.OfType<Control>().Where(c => c != _tabBar).ToList();

    public int CurrentTab
    {
        get => _current;
        set
        {
            List<Control> tabs = Tabs;
            // An index out of range is dropped silently here, with no signal; Godot reports an
            // error for it.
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

    private protected override Vector2 OwnMinimumSize() => LargestChildMinimum() + new Vector2(0, TabBarHeight);

    /// <summary>
    /// The tab bar's height is taken as the theme font size plus 8 pixels; Godot uses the tab bar's
    /// own minimum height, which depends on its style boxes, font and icons.
    /// </summary>
    private float TabBarHeight => TabsVisible ? GetThemeFontSize("font_size") + 8 : 0;

    /// <summary>Each tab fills the area under the tab bar.</summary>
    private protected override void Sort()
    {
        foreach (Control child in Tabs)
            FitChildInRect(child, new Rect2(0, TabBarHeight, Size.X, Size.Y - TabBarHeight));
    }

    public void SetTabTitle(int tabIdx, string title)
    {
        _titles[Tabs[tabIdx]] = title;
        _tabBar.SetTabTitle(tabIdx, title);
    }

    public string GetTabTitle(int tabIdx) => _titles.TryGetValue(Tabs[tabIdx], out string? title) ? title : Tabs[tabIdx].Name;

    /// <summary>
    /// The icon is only kept in _icons and, unlike a title in SetTabTitle, is not handed to the tab
    /// bar; Godot sets it on the bar's tab, where it is drawn and counts toward the bar's size.
    /// </summary>
    public void SetTabIcon(int tabIdx, Texture2D icon) => _icons[Tabs[tabIdx]] = icon;

    public new partial class PropertyName : Container.PropertyName
    {
    }

    public new partial class SignalName : Container.SignalName
    {
        public static readonly StringName TabChanged = "tab_changed";
        public static readonly StringName TabSelected = "tab_selected";
    }
}

public partial class TabBar : Control
{
    private sealed class Tab
    {
        public string Title = "";
    }

    private readonly List<Tab> _tabs = new();
    private int _current = -1;

    public TabBar()
    {
        FocusMode = FocusModeEnum.All;
    }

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

    internal void SetCurrentNoSignal(int value) => _current = value;

    public void SetTabTitle(int tabIdx, string title) => _tabs[tabIdx].Title = title;
}
