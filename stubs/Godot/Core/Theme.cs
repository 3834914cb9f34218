// Stand-in for the Godot engine's C# API: Theme, fonts and style boxes (values kept and read back; nothing is drawn).
namespace Godot;

public partial class Theme : Resource
{
    private readonly Dictionary<(StringName, StringName), Color> _colors = new();
    private readonly Dictionary<(StringName, StringName), int> _constants = new();
    private readonly Dictionary<(StringName, StringName), int> _fontSizes = new();
    private readonly Dictionary<(StringName, StringName), Font> _fonts = new();
    private readonly Dictionary<(StringName, StringName), StyleBox> _styleboxes = new();

    public Font? DefaultFont { get; set; }

    public int DefaultFontSize { get; set; } = -1;

    public float DefaultBaseScale { get; set; }

    public void SetColor(StringName name, StringName themeType, Color color) => _colors[(name, themeType)] = color;

    public Color GetColor(StringName name, StringName themeType) => _colors.TryGetValue((name, themeType), out Color v) ? v : new Color(0, 0, 0, 1);

    public bool HasColor(StringName name, StringName themeType) => _colors.ContainsKey((name, themeType));

    public void SetConstant(StringName name, StringName themeType, int constant) => _constants[(name, themeType)] = constant;

    public int GetConstant(StringName name, StringName themeType) => _constants.TryGetValue((name, themeType), out int v) ? v : 0;

    public bool HasConstant(StringName name, StringName themeType) => _constants.ContainsKey((name, themeType));

    public void SetFontSize(StringName name, StringName themeType, int fontSize) => _fontSizes[(name, themeType)] = fontSize;

    public int GetFontSize(StringName name, StringName themeType) =>
        _fontSizes.TryGetValue((name, themeType), out int v) ? v : DefaultFontSize > 0 ? DefaultFontSize : ThemeDB.FallbackFontSize;

    public bool HasFontSize(StringName name, StringName themeType) => _fontSizes.ContainsKey((name, themeType)) || DefaultFontSize > 0;

    public void SetFont(StringName name, StringName themeType, Font font) => _fonts[(name, themeType)] = font;

    public Font GetFont(StringName name, StringName themeType) =>
        _fonts.TryGetValue((name, themeType), out Font? v) ? v : DefaultFont ?? ThemeDB.FallbackFont;

    public bool HasFont(StringName name, StringName themeType) => _fonts.ContainsKey((name, themeType)) || DefaultFont != null;

    public void SetStylebox(StringName name, StringName themeType, StyleBox texture) => _styleboxes[(name, themeType)] = texture;

    public StyleBox GetStylebox(StringName name, StringName themeType) =>
        _styleboxes.TryGetValue((name, themeType), out StyleBox? v) ? v : ThemeDB.FallbackStylebox;

    public bool HasStylebox(StringName name, StringName themeType) => _styleboxes.ContainsKey((name, themeType));
}

public static partial class ThemeDB
{
    public static int FallbackFontSize { get; set; } = 16;

    public static float FallbackBaseScale { get; set; } = 1f;

    public static Font FallbackFont { get; set; } = new SystemFont();

    public static StyleBox FallbackStylebox { get; set; } = new StyleBoxEmpty();

    public static Theme GetDefaultTheme() => _default;

    public static Theme GetProjectTheme() => _default;

    private static readonly Theme _default = new();
}

/// <summary>A font: text is measured as if each character were half the font size wide and one size high.</summary>
public partial class Font : Resource
{
    public Collections.Array<Font> Fallbacks { get; set; } = new();

    public float GetHeight(int fontSize = 16) => fontSize;

    public float GetAscent(int fontSize = 16) => fontSize * 0.8f;

    public float GetDescent(int fontSize = 16) => fontSize * 0.2f;

    public Vector2 GetStringSize(string text, HorizontalAlignment alignment = HorizontalAlignment.Left, float width = -1f,
        int fontSize = 16, TextServer.JustificationFlag justificationFlags = TextServer.JustificationFlag.Kashida | TextServer.JustificationFlag.WordBound,
        TextServer.Direction direction = TextServer.Direction.Auto, TextServer.Orientation orientation = TextServer.Orientation.Horizontal) =>
        new(text.Length * fontSize * 0.5f, fontSize);

    public Vector2 GetMultilineStringSize(string text, HorizontalAlignment alignment = HorizontalAlignment.Left, float width = -1f,
        int fontSize = 16, int maxLines = -1)
    {
        string[] lines = text.Split('\n');
        return new Vector2(lines.Max(l => l.Length) * fontSize * 0.5f, lines.Length * fontSize);
    }

    public Vector2 GetCharSize(long @char, int fontSize) => new(fontSize * 0.5f, fontSize);

    public bool HasChar(long @char) => true;
}

public partial class FontFile : Font
{
    public byte[] Data { get; set; } = System.Array.Empty<byte>();

    public Error LoadDynamicFont(string path) => Error.Ok;
}

public partial class SystemFont : Font
{
    public string[] FontNames { get; set; } = System.Array.Empty<string>();
}

public partial class FontVariation : Font
{
    public Font? BaseFont { get; set; }

    public float VariationEmbolden { get; set; }

    public int SpacingGlyph { get; set; }
}

public partial class LabelSettings : Resource
{
    public Font? Font { get; set; }

    public int FontSize { get; set; } = 16;

    public Color FontColor { get; set; } = new(1, 1, 1, 1);

    public float LineSpacing { get; set; } = 3f;

    public int OutlineSize { get; set; }

    public Color OutlineColor { get; set; } = new(1, 1, 1, 1);

    public int ShadowSize { get; set; } = 1;

    public Color ShadowColor { get; set; } = new(0, 0, 0, 0);

    public Vector2 ShadowOffset { get; set; } = new(1, 1);
}

public partial class StyleBox : Resource
{
    public float ContentMarginLeft { get; set; } = -1f;

    public float ContentMarginTop { get; set; } = -1f;

    public float ContentMarginRight { get; set; } = -1f;

    public float ContentMarginBottom { get; set; } = -1f;

    public void SetContentMarginAll(float offset) =>
        ContentMarginLeft = ContentMarginTop = ContentMarginRight = ContentMarginBottom = offset;

    public float GetContentMargin(Side margin) => margin switch
    {
        Side.Left => ContentMarginLeft,
        Side.Top => ContentMarginTop,
        Side.Right => ContentMarginRight,
        _ => ContentMarginBottom,
    };

    public void SetContentMargin(Side margin, float offset)
    {
        switch (margin)
        {
            case Side.Left: ContentMarginLeft = offset; break;
            case Side.Top: ContentMarginTop = offset; break;
            case Side.Right: ContentMarginRight = offset; break;
            default: ContentMarginBottom = offset; break;
        }
    }

    public float GetMargin(Side margin) => Math.Max(0f, GetContentMargin(margin));

    public Vector2 GetMinimumSize() => new(GetMargin(Side.Left) + GetMargin(Side.Right), GetMargin(Side.Top) + GetMargin(Side.Bottom));
}

public partial class StyleBoxEmpty : StyleBox
{
}

public partial class StyleBoxFlat : StyleBox
{
    public Color BgColor { get; set; } = new(0.6f, 0.6f, 0.6f, 1f);

    public bool DrawCenter { get; set; } = true;

    public bool Skew { get; set; }

    public int BorderWidthLeft { get; set; }

    public int BorderWidthTop { get; set; }

    public int BorderWidthRight { get; set; }

    public int BorderWidthBottom { get; set; }

    public Color BorderColor { get; set; } = new(0.8f, 0.8f, 0.8f, 1f);

    public bool BorderBlend { get; set; }

    public int CornerRadiusTopLeft { get; set; }

    public int CornerRadiusTopRight { get; set; }

    public int CornerRadiusBottomRight { get; set; }

    public int CornerRadiusBottomLeft { get; set; }

    public int CornerDetail { get; set; } = 8;

    public float ExpandMarginLeft { get; set; }

    public float ExpandMarginTop { get; set; }

    public float ExpandMarginRight { get; set; }

    public float ExpandMarginBottom { get; set; }

    public Color ShadowColor { get; set; } = new(0, 0, 0, 0.6f);

    public int ShadowSize { get; set; }

    public Vector2 ShadowOffset { get; set; }

    public bool AntiAliasing { get; set; } = true;

    public void SetBorderWidthAll(int width) => BorderWidthLeft = BorderWidthTop = BorderWidthRight = BorderWidthBottom = width;

    public int GetBorderWidthMin() => Math.Min(Math.Min(BorderWidthLeft, BorderWidthTop), Math.Min(BorderWidthRight, BorderWidthBottom));

    public void SetCornerRadiusAll(int radius) =>
        CornerRadiusTopLeft = CornerRadiusTopRight = CornerRadiusBottomRight = CornerRadiusBottomLeft = radius;

    public void SetExpandMarginAll(float size) => ExpandMarginLeft = ExpandMarginTop = ExpandMarginRight = ExpandMarginBottom = size;

    public void SetCornerRadius(Corner corner, int radius)
    {
        switch (corner)
        {
            case Corner.TopLeft: CornerRadiusTopLeft = radius; break;
            case Corner.TopRight: CornerRadiusTopRight = radius; break;
            case Corner.BottomRight: CornerRadiusBottomRight = radius; break;
            default: CornerRadiusBottomLeft = radius; break;
        }
    }

    public void SetBorderWidth(Side margin, int width)
    {
        switch (margin)
        {
            case Side.Left: BorderWidthLeft = width; break;
            case Side.Top: BorderWidthTop = width; break;
            case Side.Right: BorderWidthRight = width; break;
            default: BorderWidthBottom = width; break;
        }
    }
}

public partial class StyleBoxLine : StyleBox
{
    public Color Color { get; set; } = new(0, 0, 0, 1);

    public int Thickness { get; set; } = 1;

    public bool Vertical { get; set; }
}
