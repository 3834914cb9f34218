// Stand-in for the Godot engine's C# API: Label and RichTextLabel (text kept; BBCode parsed to plain text, nothing drawn).
using System.Text;
using System.Text.RegularExpressions;

namespace Godot;

public partial class Label : Control
{
    private string _text = "";

    public Label()
    {
        MouseFilter = MouseFilterEnum.Ignore;
    }

    public string Text
    {
        get => _text;
        set
        {
            _text = value ?? "";
            UpdateMinimumSize();
        }
    }

    public HorizontalAlignment HorizontalAlignment { get; set; }

    public TextServer.AutowrapMode AutowrapMode { get; set; }

    public bool ClipText { get; set; }

    public TextServer.OverrunBehavior TextOverrunBehavior { get; set; }

    public bool Uppercase { get; set; }

    public LabelSettings? LabelSettings { get; set; }

    private protected override Vector2 OwnMinimumSize()
    {
        int fontSize = LabelSettings?.FontSize ?? GetThemeFontSize("font_size");
        Vector2 size = GetThemeFont("font").GetMultilineStringSize(Uppercase ? _text.ToUpperInvariant() : _text, fontSize: fontSize);
        return AutowrapMode != TextServer.AutowrapMode.Off || ClipText || TextOverrunBehavior != TextServer.OverrunBehavior.NoTrimming
            ? new Vector2(1, size.Y)
            : size;
    }

    public new partial class PropertyName : Control.PropertyName
    {
    }
}

/// <summary>
/// Rich text: the BBCode (Text, AppendText and the Push*/Pop calls) is kept; GetParsedText gives the plain text.
/// </summary>
public partial class RichTextLabel : Control
{
    // Godot's own tags; any other bracketed text is shown as it is.
    private static readonly Regex _tags = new(
        @"\[(/?)(b|i|u|s|code|char|lang|p|center|fill|left|right|indent|url|hint|dropcap|table|cell|ul|ol|lb|rb|img|color|outline_color|outline_size|font|font_size|opentype_features|otf|fade|shake|wave|tornado|rainbow|pulse|bgcolor|fgcolor|br)(?=[\]= ])([^\]]*)\]",
        RegexOptions.Compiled);

    private string _text = "";
    private readonly StringBuilder _content = new();
    private readonly Stack<string> _open = new();

    public RichTextLabel()
    {
        MouseFilter = MouseFilterEnum.Stop;
    }

    public event Action<Variant> MetaClicked { add => AddSignalHandler(SignalName.MetaClicked, value); remove => RemoveSignalHandler(SignalName.MetaClicked, value); }

    public string Text
    {
        get => _text;
        set
        {
            _text = value ?? "";
            _content.Clear();
            _open.Clear();
            UpdateMinimumSize();
        }
    }

    public bool BbcodeEnabled { get; set; }

    public bool FitContent { get; set; }

    public bool ScrollActive { get; set; } = true;

    public bool ScrollFollowing { get; set; }

    public TextServer.AutowrapMode AutowrapMode { get; set; } = TextServer.AutowrapMode.WordSmart;

    public HorizontalAlignment HorizontalAlignment { get; set; }

    /// <summary>Everything shown, as BBCode: the text, then what was appended since it was set.</summary>
    internal string Content => (BbcodeEnabled ? _text : EscapeBbcode(_text)) + _content;

    private static string EscapeBbcode(string text) => text.Replace("[", "[lb]");

    public void Clear()
    {
        _content.Clear();
        _open.Clear();
        _text = "";
        UpdateMinimumSize();
    }

    public void AppendText(string bbcode)
    {
        _content.Append(bbcode);
        UpdateMinimumSize();
    }

    public void AddText(string text)
    {
        _content.Append(EscapeBbcode(text));
        UpdateMinimumSize();
    }

    public void Newline() => _content.Append('\n');

    /// <summary>
    /// Every argument is ignored and only an empty img tag is appended, so no image is kept; Godot
    /// inserts the image itself.
    /// </summary>
    public void AddImage(Texture2D image, int width = 0, int height = 0, Color? color = null,
        InlineAlignment inlineAlign = InlineAlignment.Center, Rect2? region = null, Variant key = default,
        bool pad = false, string tooltip = "", bool sizeInPercent = false) =>
        _content.Append("[img][/img]");

    private void Push(string tag, string argument = "")
    {
        _content.Append('[').Append(tag).Append(argument).Append(']');
        _open.Push(tag);
    }

    public void PushColor(Color color) => Push("color", "=#" + color.ToHtml());

    public void PushOutlineColor(Color color) => Push("outline_color", "=#" + color.ToHtml());

    public void PushOutlineSize(int outlineSize) => Push("outline_size", "=" + outlineSize);

    public void PushFontSize(int fontSize) => Push("font_size", "=" + fontSize);

    public void Pop()
    {
        if (_open.Count > 0)
            _content.Append("[/").Append(_open.Pop()).Append(']');
    }

    /// <summary>The text without its BBCode tags.</summary>
    public string GetParsedText()
    {
        string parsed = _tags.Replace(Content, m => m.Groups[2].Value switch
        {
            "lb" when m.Groups[1].Value.Length == 0 => "\u0001",
            "rb" when m.Groups[1].Value.Length == 0 => "]",
            _ => "",
        });
        return parsed.Replace("\u0001", "[");
    }

    /// <summary>
    /// Lines are counted by newline only, with no wrapping; Godot counts the lines after layout, so
    /// wrapped text gives more.
    /// </summary>
    public int GetLineCount() => GetParsedText().Split('\n').Length;

    /// <summary>
    /// Height and width are rough estimates from the font size (width takes half the size per
    /// character) rather than Godot's measured layout.
    /// </summary>
    public int GetContentHeight() => GetLineCount() * GetThemeFontSize("normal_font_size");

    public int GetContentWidth() => (int)(GetParsedText().Split('\n').Max(l => l.Length) * GetThemeFontSize("normal_font_size") * 0.5f);

    /// <summary>
    /// Does nothing in this stub; Godot scrolls the view to that line.
    /// </summary>
    public void ScrollToLine(int line)
    {
    }

    public VScrollBar GetVScrollBar() => _vScrollBar ??= new VScrollBar();

    private VScrollBar? _vScrollBar;

    private protected override Vector2 OwnMinimumSize()
    {
        if (!FitContent)
            return Vector2.Zero;
        return new Vector2(AutowrapMode == TextServer.AutowrapMode.Off ? GetContentWidth() : 0, GetContentHeight());
    }

    public new partial class PropertyName : Control.PropertyName
    {
    }

    public new partial class SignalName : Control.SignalName
    {
        public static readonly StringName MetaClicked = "meta_clicked";
    }
}
