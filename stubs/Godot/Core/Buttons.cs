// Stand-in for the Godot engine's C# API: buttons (BaseButton, Button, CheckBox, CheckButton, OptionButton, ButtonGroup...).
namespace Godot;

public partial class BaseButton : Control
{
    public enum DrawMode : long
    {
        Normal = 0,
        Pressed = 1,
        Hover = 2,
        Disabled = 3,
        HoverPressed = 4,
    }

    public enum ActionModeEnum : long
    {
        Press = 0,
        Release = 1,
    }

    private bool _buttonPressed;
    private ButtonGroup? _buttonGroup;

    public BaseButton()
    {
        FocusMode = FocusModeEnum.All;
        // The button's own reaction comes first, so that emitting Pressed acts as a click would.
        AddSignalHandler(SignalName.Pressed, new Action(OnPressedSignal));
    }

    public event Action Pressed { add => AddSignalHandler(SignalName.Pressed, value); remove => RemoveSignalHandler(SignalName.Pressed, value); }
    public event Action<bool> Toggled { add => AddSignalHandler(SignalName.Toggled, value); remove => RemoveSignalHandler(SignalName.Toggled, value); }
    public event Action ButtonDown { add => AddSignalHandler(SignalName.ButtonDown, value); remove => RemoveSignalHandler(SignalName.ButtonDown, value); }
    public event Action ButtonUp { add => AddSignalHandler(SignalName.ButtonUp, value); remove => RemoveSignalHandler(SignalName.ButtonUp, value); }

    public bool Disabled { get; set; }

    public bool ToggleMode { get; set; }

    public ActionModeEnum ActionMode { get; set; } = ActionModeEnum.Release;

    public MouseButtonMask ButtonMask { get; set; } = MouseButtonMask.Left;

    public bool KeepPressedOutside { get; set; }

    public bool ShortcutInTooltip { get; set; } = true;

    public bool ShortcutFeedback { get; set; } = true;

    public Shortcut? Shortcut { get; set; }

    public ButtonGroup? ButtonGroup
    {
        get => _buttonGroup;
        set
        {
            _buttonGroup?.Buttons.Remove(this);
            _buttonGroup = value;
            if (value != null)
            {
                value.Buttons.Add(this);
                ToggleMode = true;
            }
        }
    }

    /// <summary>The toggled state; setting it emits Toggled (and unpresses the others of its group).</summary>
    public bool ButtonPressed
    {
        get => _buttonPressed;
        set
        {
            if (!ToggleMode || _buttonPressed == value)
            {
                _buttonPressed = ToggleMode && value;
                return;
            }
            if (!value && _buttonGroup is { AllowUnpress: false })
                return;
            _buttonPressed = value;
            if (value)
                _buttonGroup?.OnButtonPressed(this);
            _Toggled(value);
            EmitSignal(SignalName.Toggled, value);
        }
    }

    public virtual void _Pressed()
    {
    }

    public virtual void _Toggled(bool toggledOn)
    {
    }

    public void SetPressedNoSignal(bool pressed)
    {
        _buttonPressed = ToggleMode && pressed;
        if (pressed)
            _buttonGroup?.OnButtonPressed(this, emit: false);
    }

    public bool IsHovered() => false;

    public DrawMode GetDrawMode() => Disabled ? DrawMode.Disabled : _buttonPressed ? DrawMode.Pressed : DrawMode.Normal;

    private void OnPressedSignal()
    {
        if (ToggleMode)
            ButtonPressed = !_buttonPressed || _buttonGroup is { AllowUnpress: false };
        _Pressed();
    }

    /// <summary>Presses the button as a click or ui_accept would: nothing happens while it is disabled.</summary>
    internal void Click()
    {
        if (Disabled)
            return;
        EmitSignal(SignalName.ButtonDown);
        EmitSignal(SignalName.ButtonUp);
        EmitSignal(SignalName.Pressed);
    }

    internal override bool BuiltInGuiInput(InputEvent @event)
    {
        if (@event.IsActionPressed("ui_accept") && !@event.IsEcho())
        {
            Click();
            return true;
        }
        return base.BuiltInGuiInput(@event);
    }

    private protected override bool IsFocusable() => !Disabled;

    public new partial class PropertyName : Control.PropertyName
    {
        public static readonly StringName Disabled = "disabled";
        public static readonly StringName ButtonPressed = "button_pressed";
        public static readonly StringName ToggleMode = "toggle_mode";
    }

    public new partial class SignalName : Control.SignalName
    {
        public static readonly StringName Pressed = "pressed";
        public static readonly StringName Toggled = "toggled";
        public static readonly StringName ButtonDown = "button_down";
        public static readonly StringName ButtonUp = "button_up";
    }
}

public partial class ButtonGroup : Resource
{
    internal readonly List<BaseButton> Buttons = new();

    public event Action<BaseButton> Pressed { add => AddSignalHandler(SignalName.Pressed, value); remove => RemoveSignalHandler(SignalName.Pressed, value); }

    public bool AllowUnpress { get; set; }

    public BaseButton? GetPressedButton() => Buttons.Find(b => b.ButtonPressed);

    public Collections.Array<BaseButton> GetButtons() => new(Buttons);

    internal void OnButtonPressed(BaseButton button, bool emit = true)
    {
        foreach (BaseButton other in Buttons.ToArray())
        {
            if (other != button && other.ButtonPressed)
            {
                if (emit)
                {
                    bool allow = AllowUnpress;
                    AllowUnpress = true;
                    other.ButtonPressed = false;
                    AllowUnpress = allow;
                }
                else
                    other.SetPressedNoSignal(false);
            }
        }
        if (emit)
            EmitSignal(SignalName.Pressed, button);
    }

    public new partial class SignalName : Resource.SignalName
    {
        public static readonly StringName Pressed = "pressed";
    }
}

public partial class Shortcut : Resource
{
    public Collections.Array Events { get; set; } = new();

    public bool HasValidEvent() => Events.Count > 0;

    public bool MatchesEvent(InputEvent @event) => Events.Any(e => e.Obj is InputEvent own && own.IsMatch(@event));

    public string GetAsText() => Events.Select(e => e.Obj).OfType<InputEvent>().FirstOrDefault()?.AsText() ?? "None";
}

public partial class Button : BaseButton
{
    private string _text = "";

    public Button()
    {
    }

    public Button(string text) => _text = text;

    public string Text
    {
        get => _text;
        set
        {
            _text = value ?? "";
            UpdateMinimumSize();
        }
    }

    public bool Flat { get; set; }

    public bool ClipText { get; set; }

    public HorizontalAlignment Alignment { get; set; } = HorizontalAlignment.Center;

    public TextServer.OverrunBehavior TextOverrunBehavior { get; set; }

    public TextServer.AutowrapMode AutowrapMode { get; set; }

    public HorizontalAlignment IconAlignment { get; set; }

    public VerticalAlignment VerticalIconAlignment { get; set; } = VerticalAlignment.Center;

    public bool ExpandIcon { get; set; }

    public Texture2D? Icon { get; set; }

    public string Language { get; set; } = "";

    public TextDirection TextDirection { get; set; }

    private protected override Vector2 OwnMinimumSize()
    {
        int fontSize = GetThemeFontSize("font_size");
        return ClipText ? new Vector2(0, fontSize) : GetThemeFont("font").GetStringSize(_text, fontSize: fontSize);
    }

    public new partial class PropertyName : BaseButton.PropertyName
    {
        public static readonly StringName Text = "text";
    }
}

public partial class CheckBox : Button
{
    public CheckBox() => ToggleMode = true;
}

public partial class CheckButton : Button
{
    public CheckButton() => ToggleMode = true;
}

public partial class LinkButton : BaseButton
{
    public string Text { get; set; } = "";

    public string Uri { get; set; } = "";

    public LinkButton()
    {
        Pressed += () =>
        {
            if (Uri.Length > 0)
                OS.ShellOpen(Uri);
        };
    }
}

/// <summary>A button that picks one of its items; choosing an item (SelectItem) emits ItemSelected, as the popup would.</summary>
public partial class OptionButton : Button
{
    private sealed class Item
    {
        public string Text = "";
        public int Id;
        public bool Disabled;
        public bool Separator;
        public Variant Metadata;
        public string Tooltip = "";
        public Texture2D? Icon;
    }

    private readonly List<Item> _items = new();
    private int _selected = -1;

    public event Action<long> ItemSelected { add => AddSignalHandler(SignalName.ItemSelected, value); remove => RemoveSignalHandler(SignalName.ItemSelected, value); }
    public event Action<long> ItemFocused { add => AddSignalHandler(SignalName.ItemFocused, value); remove => RemoveSignalHandler(SignalName.ItemFocused, value); }

    public int Selected
    {
        get => _selected;
        set => Select(value);
    }

    public int ItemCount
    {
        get => _items.Count;
        set
        {
            while (_items.Count > value)
                _items.RemoveAt(_items.Count - 1);
            while (_items.Count < value)
                _items.Add(new Item { Id = _items.Count });
        }
    }

    public bool FitToLongestItem { get; set; } = true;

    public bool AllowReselect { get; set; }

    public void AddItem(string label, int id = -1)
    {
        _items.Add(new Item { Text = label, Id = id < 0 ? _items.Count : id });
        if (_selected < 0)
            Select(0);
    }

    public void AddIconItem(Texture2D texture, string label, int id = -1)
    {
        AddItem(label, id);
        _items[^1].Icon = texture;
    }

    public void AddSeparator(string text = "") => _items.Add(new Item { Text = text, Id = -1, Separator = true });

    public void Clear()
    {
        _items.Clear();
        _selected = -1;
        Text = "";
    }

    public void RemoveItem(int idx)
    {
        _items.RemoveAt(idx);
        if (_selected >= _items.Count)
            Select(_items.Count - 1);
    }

    public void Select(int idx)
    {
        _selected = idx >= 0 && idx < _items.Count ? idx : -1;
        Text = _selected >= 0 ? _items[_selected].Text : "";
    }

    /// <summary>Chooses an item as the user would in the popup: selects it and emits ItemSelected.</summary>
    public void SelectItem(int idx)
    {
        if (idx < 0 || idx >= _items.Count || _items[idx].Disabled || _items[idx].Separator)
            return;
        if (idx == _selected && !AllowReselect)
            return;
        Select(idx);
        EmitSignal(SignalName.ItemSelected, (long)idx);
    }

    public int GetSelectedId() => _selected >= 0 ? _items[_selected].Id : -1;

    public Variant GetSelectedMetadata() => _selected >= 0 ? _items[_selected].Metadata : default;

    public int GetItemCount() => _items.Count;

    public string GetItemText(int idx) => _items[idx].Text;

    public void SetItemText(int idx, string text)
    {
        _items[idx].Text = text;
        if (idx == _selected)
            Text = text;
    }

    public int GetItemId(int idx) => _items[idx].Id;

    public void SetItemId(int idx, int id) => _items[idx].Id = id;

    public int GetItemIndex(int id) => _items.FindIndex(i => i.Id == id);

    public Variant GetItemMetadata(int idx) => _items[idx].Metadata;

    public void SetItemMetadata(int idx, Variant metadata) => _items[idx].Metadata = metadata;

    public bool IsItemDisabled(int idx) => _items[idx].Disabled;

    public void SetItemDisabled(int idx, bool disabled) => _items[idx].Disabled = disabled;

    public bool IsItemSeparator(int idx) => _items[idx].Separator;

    public string GetItemTooltip(int idx) => _items[idx].Tooltip;

    public void SetItemTooltip(int idx, string tooltip) => _items[idx].Tooltip = tooltip;

    public void SetItemIcon(int idx, Texture2D texture) => _items[idx].Icon = texture;

    public bool HasSelectableItems() => _items.Any(i => !i.Disabled && !i.Separator);

    public int GetSelectableItem(bool fromLast = false)
    {
        var indices = Enumerable.Range(0, _items.Count).Where(i => !_items[i].Disabled && !_items[i].Separator);
        return (fromLast ? indices.Reverse() : indices).DefaultIfEmpty(-1).First();
    }

    internal override bool BuiltInGuiInput(InputEvent @event)
    {
        if (@event.IsPressed() && (@event.IsAction("ui_left") || @event.IsAction("ui_right")) && _items.Count > 0)
        {
            int step = @event.IsAction("ui_left") ? -1 : 1;
            for (int i = _selected + step; i >= 0 && i < _items.Count; i += step)
            {
                if (!_items[i].Disabled && !_items[i].Separator)
                {
                    SelectItem(i);
                    return true;
                }
            }
        }
        return base.BuiltInGuiInput(@event);
    }

    public new partial class SignalName : Button.SignalName
    {
        public static readonly StringName ItemSelected = "item_selected";
        public static readonly StringName ItemFocused = "item_focused";
    }
}
