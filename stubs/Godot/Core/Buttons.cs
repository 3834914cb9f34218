// Stand-in for the Godot engine's C# API: buttons (BaseButton, Button, CheckBox, CheckButton, OptionButton, ButtonGroup...).
namespace Godot;

public partial class BaseButton : Control
{
    private bool _buttonPressed;
    private ButtonGroup? _buttonGroup;

    public BaseButton()
    {
        FocusMode = FocusModeEnum.All;
        // The button's own reaction comes first, so that emitting Pressed acts as a click would.
        AddSignalHandler(SignalName.Pressed, new Action(OnPressedSignal));
    }

    public event Action Pressed { add => AddSignalHandler(SignalName.Pressed, value); remove => RemoveSignalHandler(SignalName.Pressed, value); }

    public bool Disabled { get; set; }

    public bool ToggleMode { get; set; }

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

    /// <summary>
    /// Always false in this stub, unlike Godot, which reports whether the mouse pointer is over the
    /// button.
    /// </summary>
    public bool IsHovered() => false;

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
        // Here the click comes on the press of ui_accept. Godot, in its default button-release
        // action mode, emits Pressed only when the action is released.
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

    public bool AllowUnpress { get; set; }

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

    public bool ClipText { get; set; }

    public TextServer.OverrunBehavior TextOverrunBehavior { get; set; }

    public TextServer.AutowrapMode AutowrapMode { get; set; }

    public HorizontalAlignment IconAlignment { get; set; }

    public bool ExpandIcon { get; set; }

    public Texture2D? Icon { get; set; }

    private protected override Vector2 OwnMinimumSize()
    {
        int fontSize = GetThemeFontSize("font_size");
        return ClipText ? new Vector2(0, fontSize) : GetThemeFont("font").GetStringSize(_text, fontSize: fontSize);
    }

    public new partial class PropertyName : BaseButton.PropertyName
    {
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
    }

    private readonly List<Item> _items = new();
    private int _selected = -1;

    public event Action<long> ItemSelected { add => AddSignalHandler(SignalName.ItemSelected, value); remove => RemoveSignalHandler(SignalName.ItemSelected, value); }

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

    public bool AllowReselect { get; set; }

    public void AddItem(string label, int id = -1)
    {
        _items.Add(new Item { Text = label, Id = id < 0 ? _items.Count : id });
        if (_selected < 0)
            Select(0);
    }

    public void Clear()
    {
        _items.Clear();
        _selected = -1;
        Text = "";
    }

    public void Select(int idx)
    {
        // An index outside the items selects nothing here, whereas Godot reports an error and
        // leaves the selection as it was.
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
    }
}
