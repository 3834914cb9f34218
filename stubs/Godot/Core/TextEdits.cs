// Stand-in for the Godot engine's C# API: LineEdit and TextEdit (typing from delivered key events, submit on Enter).
namespace Godot;

public partial class LineEdit : Control
{
    public enum MenuItems : long
    {
        Cut = 0,
        Copy = 1,
        Paste = 2,
        Clear = 3,
        SelectAll = 4,
        Undo = 5,
        Redo = 6,
    }

    public enum VirtualKeyboardTypeEnum : long
    {
        Default = 0,
        Multiline = 1,
        Number = 2,
        NumberDecimal = 3,
        Phone = 4,
        EmailAddress = 5,
        Password = 6,
        Url = 7,
    }

    private string _text = "";
    private int _caret;
    private bool _editing;

    public LineEdit()
    {
        FocusMode = FocusModeEnum.All;
        MouseDefaultCursorShape = CursorShape.Ibeam;
    }

    public event Action<string> TextChanged { add => AddSignalHandler(SignalName.TextChanged, value); remove => RemoveSignalHandler(SignalName.TextChanged, value); }
    public event Action<string> TextChangeRejected { add => AddSignalHandler(SignalName.TextChangeRejected, value); remove => RemoveSignalHandler(SignalName.TextChangeRejected, value); }
    public event Action<string> TextSubmitted { add => AddSignalHandler(SignalName.TextSubmitted, value); remove => RemoveSignalHandler(SignalName.TextSubmitted, value); }
    public event Action<bool> EditingToggled { add => AddSignalHandler(SignalName.EditingToggled, value); remove => RemoveSignalHandler(SignalName.EditingToggled, value); }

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

    public string PlaceholderText { get; set; } = "";

    public HorizontalAlignment Alignment { get; set; }

    public int MaxLength { get; set; }

    public bool Editable { get; set; } = true;

    public bool KeepEditingOnTextSubmit { get; set; }

    public bool ExpandToTextLength { get; set; }

    public bool ContextMenuEnabled { get; set; } = true;

    public bool EmojiMenuEnabled { get; set; } = true;

    public bool VirtualKeyboardEnabled { get; set; } = true;

    public VirtualKeyboardTypeEnum VirtualKeyboardType { get; set; }

    public bool ClearButtonEnabled { get; set; }

    public bool ShortcutKeysEnabled { get; set; } = true;

    public bool MiddleMousePasteEnabled { get; set; } = true;

    public bool SelectingEnabled { get; set; } = true;

    public bool DeselectOnFocusLossEnabled { get; set; } = true;

    public bool DragAndDropSelectionEnabled { get; set; } = true;

    public bool Flat { get; set; }

    public bool DrawControlChars { get; set; }

    public bool SelectAllOnFocus { get; set; }

    public bool CaretBlink { get; set; }

    public float CaretBlinkInterval { get; set; } = 0.65f;

    public bool CaretMidGrapheme { get; set; }

    public bool CaretForceDisplayed { get; set; }

    public bool Secret { get; set; }

    public string SecretCharacter { get; set; } = "•";

    public string Language { get; set; } = "";

    public TextDirection TextDirection { get; set; }

    public int CaretColumn
    {
        get => _caret;
        set => _caret = Math.Clamp(value, 0, _text.Length);
    }

    public void Clear() => SetTextAndNotify("");

    public void SelectAll()
    {
    }

    public void Deselect()
    {
    }

    public bool HasSelection() => false;

    public string GetSelectedText() => "";

    public void Select(int from = 0, int to = -1)
    {
    }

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

    public void DeleteText(int fromColumn, int toColumn)
    {
        int caret = _caret;
        SetTextAndNotify(_text.Remove(fromColumn, toColumn - fromColumn));
        _caret = Math.Min(caret, _text.Length);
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

    public bool IsEditing() => _editing;

    public int GetScrollOffset() => 0;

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

    private protected override Vector2 OwnMinimumSize() => new(0, GetThemeFontSize("font_size"));

    public new partial class PropertyName : Control.PropertyName
    {
        public static readonly StringName Text = "text";
    }

    public new partial class SignalName : Control.SignalName
    {
        public static readonly StringName TextChanged = "text_changed";
        public static readonly StringName TextChangeRejected = "text_change_rejected";
        public static readonly StringName TextSubmitted = "text_submitted";
        public static readonly StringName EditingToggled = "editing_toggled";
    }
}

public partial class TextEdit : Control
{
    public enum LineWrappingMode : long
    {
        None = 0,
        Boundary = 1,
    }

    private string _text = "";

    public TextEdit()
    {
        FocusMode = FocusModeEnum.All;
    }

    public event Action TextChanged { add => AddSignalHandler(SignalName.TextChanged, value); remove => RemoveSignalHandler(SignalName.TextChanged, value); }
    public event Action TextSet { add => AddSignalHandler(SignalName.TextSet, value); remove => RemoveSignalHandler(SignalName.TextSet, value); }
    public event Action CaretChanged { add => AddSignalHandler(SignalName.CaretChanged, value); remove => RemoveSignalHandler(SignalName.CaretChanged, value); }

    public string Text
    {
        get => _text;
        set
        {
            _text = value ?? "";
            EmitSignal(SignalName.TextSet);
        }
    }

    public string PlaceholderText { get; set; } = "";

    public bool Editable { get; set; } = true;

    public LineWrappingMode WrapMode { get; set; }

    public TextServer.AutowrapMode AutowrapMode { get; set; } = TextServer.AutowrapMode.WordSmart;

    public bool ScrollFitContentHeight { get; set; }

    public bool ContextMenuEnabled { get; set; } = true;

    public bool ShortcutKeysEnabled { get; set; } = true;

    public double ScrollVertical { get; set; }

    public int ScrollHorizontal { get; set; }

    public int GetLineCount() => _text.Split('\n').Length;

    public string GetLine(int line) => _text.Split('\n')[line];

    public void SetLine(int line, string newText)
    {
        string[] lines = _text.Split('\n');
        lines[line] = newText;
        SetTextAndNotify(string.Join("\n", lines));
    }

    public int CaretLine { get; private set; }

    public int CaretColumn { get; private set; }

    public int GetCaretLine(int caretIndex = 0) => CaretLine;

    public int GetCaretColumn(int caretIndex = 0) => CaretColumn;

    public void SetCaretLine(int line, bool adjustViewport = true, bool canBeHidden = true, int wrapIndex = 0, int caretIndex = 0) =>
        CaretLine = Math.Clamp(line, 0, GetLineCount() - 1);

    public void SetCaretColumn(int column, bool adjustViewport = true, int caretIndex = 0) =>
        CaretColumn = Math.Clamp(column, 0, GetLine(CaretLine).Length);

    public void Clear() => SetTextAndNotify("");

    public void InsertTextAtCaret(string text, int caretIndex = -1)
    {
        string[] lines = _text.Split('\n');
        string line = lines[CaretLine];
        lines[CaretLine] = line.Insert(Math.Min(CaretColumn, line.Length), text);
        SetTextAndNotify(string.Join("\n", lines));
        CaretColumn += text.Length;
    }

    public void SelectAll()
    {
    }

    public void Deselect(int caretIndex = -1)
    {
    }

    public string GetSelectedText(int caretIndex = -1) => "";

    private void SetTextAndNotify(string text)
    {
        if (text == _text)
            return;
        _text = text;
        EmitSignal(SignalName.TextChanged);
    }

    internal override bool BuiltInGuiInput(InputEvent @event)
    {
        if (@event is not InputEventKey { Pressed: true } key || !Editable)
            return base.BuiltInGuiInput(@event);
        if (key.Keycode is Key.Enter or Key.KpEnter)
        {
            InsertTextAtCaret("\n");
            CaretLine++;
            CaretColumn = 0;
            return true;
        }
        if (key.Keycode == Key.Backspace)
        {
            if (_text.Length > 0)
                SetTextAndNotify(_text[..^1]);
            return true;
        }
        if (key.Unicode >= 32 && !key.CtrlPressed && !key.AltPressed)
        {
            InsertTextAtCaret(char.ConvertFromUtf32((int)key.Unicode));
            return true;
        }
        return base.BuiltInGuiInput(@event);
    }

    public new partial class PropertyName : Control.PropertyName
    {
        public static readonly StringName Text = "text";
    }

    public new partial class SignalName : Control.SignalName
    {
        public static readonly StringName TextChanged = "text_changed";
        public static readonly StringName TextSet = "text_set";
        public static readonly StringName CaretChanged = "caret_changed";
    }
}
