// Stand-in for the Godot engine's C# API: Theme, fonts and style boxes (values kept and read back; nothing is drawn).
namespace Godot;

public partial class Theme : Resource
{
    private readonly Dictionary<(StringName, StringName), Color> _colors = new();
    private readonly Dictionary<(StringName, StringName), int> _constants = new();
    private readonly Dictionary<(StringName, StringName), int> _fontSizes = new();
    private readonly Dictionary<(StringName, StringName), Font> _fonts = new();

    public Font? DefaultFont { get; set; }

    public int DefaultFontSize { get; set; } = -1;

    public Color GetColor(StringName name, StringName themeType) => _colors.TryGetValue((name, themeType), out Color v) ? v : new Color(0, 0, 0, 1);

    public bool HasColor(StringName name, StringName themeType) => _colors.ContainsKey((name, themeType));

    public int GetConstant(StringName name, StringName themeType) => _constants.TryGetValue((name, themeType), out int v) ? v : 0;

    public bool HasConstant(StringName name, StringName themeType) => _constants.ContainsKey((name, themeType));

    public int GetFontSize(StringName name, StringName themeType) =>
        _fontSizes.TryGetValue((name, themeType), out int v) ? v : DefaultFontSize > 0 ? DefaultFontSize : ThemeDB.FallbackFontSize;

    public bool HasFontSize(StringName name, StringName themeType) => _fontSizes.ContainsKey((name, themeType)) || DefaultFontSize > 0;

    public Font GetFont(StringName name, StringName themeType) =>
        _fonts.TryGetValue((name, themeType), out Font? v) ? v : DefaultFont ?? ThemeDB.FallbackFont;

    public bool HasFont(StringName name, StringName themeType) => _fonts.ContainsKey((name, themeType)) || DefaultFont != null;
}

public static partial class ThemeDB
{
    public static int FallbackFontSize { get; set; } = 16;

    public static Font FallbackFont { get; set; } = new SystemFont();
}

/// <summary>A font: text is measured as if each character were half the font size wide and one size high.</summary>
public partial class Font : Resource
{
    /// <summary>
    /// Returns the size itself, while a real Godot font gives ascent plus descent, which usually
    /// differs from the size.
    /// </summary>
    public float GetHeight(int fontSize = 16) => fontSize;

    public Vector2 GetStringSize(string text, HorizontalAlignment alignment = HorizontalAlignment.Left, float width = -1f,
        int fontSize = 16, TextServer.JustificationFlag justificationFlags = TextServer.JustificationFlag.Kashida | TextServer.JustificationFlag.WordBound,
        TextServer.Direction direction = TextServer.Direction.Auto, TextServer.Orientation orientation = TextServer.Orientation.Horizontal) =>
        new(text.Length * fontSize * 0.5f, fontSize);

    /// <summary>
    /// Ignores alignment, width and maxLines, so lines break only at each '\n'; Godot also wraps at
    /// a positive width and stops after maxLines. For "ab\ncdef" at size 16, this gives 32 by 32.
    /// </summary>
    public Vector2 GetMultilineStringSize(string text, HorizontalAlignment alignment = HorizontalAlignment.Left, float width = -1f,
        int fontSize = 16, int maxLines = -1)
    {
        string[] lines = text.Split('\n');
        return new Vector2(lines.Max(l => l.Length) * fontSize * 0.5f, lines.Length * fontSize);
    }
}

public partial class SystemFont : Font
{
}

public partial class LabelSettings : Resource
{
    public int FontSize { get; set; } = 16;
}

public partial class StyleBox : Resource
{
}

public partial class StyleBoxFlat : StyleBox
{
    public Color BgColor { get; set; } = new(0.6f, 0.6f, 0.6f, 1f);

    public bool DrawCenter { get; set; } = true;

    public int CornerRadiusTopLeft { get; set; }

    public int CornerRadiusTopRight { get; set; }

    public int CornerRadiusBottomRight { get; set; }

    public int CornerRadiusBottomLeft { get; set; }
}
