// Stand-in for the Godot engine's C# API: LineEdit and TextEdit (typing from delivered key events, submit on Enter).
namespace Godot;

public partial class LineEdit : Control
{
    private string _text = "";
    private int _caret;
    private bool _editing;

    public LineEdit()
    {
        FocusMode = FocusModeEnum.All;
        MouseDefaultCursorShape = CursorShape.Ibeam;
    }

    public event Action<string> TextSubmitted { add => AddSignalHandler(SignalName.TextSubmitted, value); remove => RemoveSignalHandler(SignalName.TextSubmitted, value); }

    /// <summary>The text; setting it moves no caret past the end and emits no TextChanged, as in Godot.</summary>
    public string Text
    {
        get => _text;
        set
        {
            _text = value ?? "";
            if (MaxLength > 0 && _text.Length > MaxLength)
                _text = _text[..MaxLength];
            _caret = Math.Min(_caret, _text.Length);
        }
    }

    public int MaxLength { get; set; }

    public bool Editable { get; set; } = true;

    public bool KeepEditingOnTextSubmit { get; set; }

    public int CaretColumn
    {
        get => _caret;
        set => _caret = Math.Clamp(value, 0, _text.Length);
    }

    public void Clear() => SetTextAndNotify("");

    public void InsertTextAtCaret(string text)
    {
        string inserted = _text.Insert(_caret, text);
        if (MaxLength > 0 && inserted.Length > MaxLength)
        {
            EmitSignal(SignalName.TextChangeRejected, inserted[MaxLength..]);
            inserted = inserted[..MaxLength];
        }
        int caret = Math.Min(_caret + text.Length, inserted.Length);
        SetTextAndNotify(inserted);
        _caret = caret;
    }

    public void DeleteCharAtCaret()
    {
        if (_caret < _text.Length)
            SetTextAndNotify(_text.Remove(_caret, 1));
    }

    public void Edit()
    {
        if (_editing || !Editable)
            return;
        _editing = true;
        GrabFocus();
        EmitSignal(SignalName.EditingToggled, true);
    }

    public void Unedit()
    {
        if (!_editing)
            return;
        _editing = false;
        EmitSignal(SignalName.EditingToggled, false);
    }

    private void SetTextAndNotify(string text)
    {
        if (text == _text)
            return;
        Text = text;
        EmitSignal(SignalName.TextChanged, _text);
    }

    /// <summary>Typing: printable characters insert, Backspace and Delete erase, the arrows move (up and down to the start and end, as Home and End), Enter submits.</summary>
    internal override bool BuiltInGuiInput(InputEvent @event)
    {
        // Keys are matched here by keycode, while Godot's LineEdit goes through the ui_text input
        // actions and also handles selection, the clipboard and word-wise moves; a Ctrl or Alt
        // combination falls through to the base handler in this stub.
        if (@event is not InputEventKey { Pressed: true } key || !Editable)
            return base.BuiltInGuiInput(@event);
        if (!_editing)
            Edit();
        switch (key.Keycode)
        {
            case Key.Enter or Key.KpEnter:
                EmitSignal(SignalName.TextSubmitted, _text);
                if (!KeepEditingOnTextSubmit)
                    Unedit();
                return true;
            case Key.Backspace:
                if (_caret > 0)
                {
                    int caret = _caret - 1;
                    SetTextAndNotify(_text.Remove(caret, 1));
                    _caret = caret;
                }
                return true;
            case Key.Delete:
                DeleteCharAtCaret();
                return true;
            case Key.Left:
                CaretColumn--;
                return true;
            case Key.Right:
                CaretColumn++;
                return true;
            case Key.Home or Key.Up:
                CaretColumn = 0;
                return true;
            case Key.End or Key.Down:
                CaretColumn = _text.Length;
                return true;
            case Key.Escape:
                Unedit();
                return false;
        }
        if (key.Unicode >= 32 && !key.CtrlPressed && !key.AltPressed)
        {
            InsertTextAtCaret(char.ConvertFromUtf32((int)key.Unicode));
            return true;
        }
        return base.BuiltInGuiInput(@event);
    }

    private protected override void OnExitTree()
    {
        _editing = false;
        base.OnExitTree();
    }

    /// <summary>
    /// Only the font size counts toward the height here, and the width is zero; Godot's LineEdit
    /// also adds its style box margins and a minimum character width.
    /// </summary>
    private protected override Vector2 OwnMinimumSize() => new(0, GetThemeFontSize("font_size"));

    public new partial class PropertyName : Control.PropertyName
    {
    }

    public new partial class SignalName : Control.SignalName
    {
        public static readonly StringName TextChanged = "text_changed";
        public static readonly StringName TextChangeRejected = "text_change_rejected";
        public static readonly StringName TextSubmitted = "text_submitted";
        public static readonly StringName EditingToggled = "editing_toggled";
    }
}
