// Stand-in for the Godot engine's C# API: controls that show a texture or a colour (TextureRect, TextureButton, NinePatchRect, ColorRect, Panel...).
namespace Godot;

public partial class TextureRect : Control
{
    public enum ExpandModeEnum : long
    {
        KeepSize = 0,
        IgnoreSize = 1,
        FitWidth = 2,
        FitWidthProportional = 3,
        FitHeight = 4,
        FitHeightProportional = 5,
    }

    public enum StretchModeEnum : long
    {
        Scale = 0,
        Tile = 1,
        Keep = 2,
        KeepCentered = 3,
        KeepAspect = 4,
        KeepAspectCentered = 5,
        KeepAspectCovered = 6,
    }

    private Texture2D? _texture;

    public TextureRect()
    {
        MouseFilter = MouseFilterEnum.Pass;
    }

    public Texture2D? Texture
    {
        get => _texture;
        set
        {
            _texture = value;
            UpdateMinimumSize();
        }
    }

    public ExpandModeEnum ExpandMode { get; set; }

    public StretchModeEnum StretchMode { get; set; }

    public bool FlipH { get; set; }

    public bool FlipV { get; set; }

    private protected override Vector2 OwnMinimumSize() =>
        _texture != null && ExpandMode == ExpandModeEnum.KeepSize ? (Vector2)_texture.GetSize() : Vector2.Zero;

    public new partial class PropertyName : Control.PropertyName
    {
        public static readonly StringName Texture = "texture";
    }
}

public partial class TextureButton : BaseButton
{
    public enum StretchModeEnum : long
    {
        Scale = 0,
        Tile = 1,
        Keep = 2,
        KeepCentered = 3,
        KeepAspect = 4,
        KeepAspectCentered = 5,
        KeepAspectCovered = 6,
    }

    public Texture2D? TextureNormal { get; set; }

    public Texture2D? TexturePressed { get; set; }

    public Texture2D? TextureHover { get; set; }

    public Texture2D? TextureDisabled { get; set; }

    public Texture2D? TextureFocused { get; set; }

    public Resource? TextureClickMask { get; set; }

    public bool IgnoreTextureSize { get; set; }

    public StretchModeEnum StretchMode { get; set; }

    public bool FlipH { get; set; }

    public bool FlipV { get; set; }

    private protected override Vector2 OwnMinimumSize() =>
        TextureNormal != null && !IgnoreTextureSize ? (Vector2)TextureNormal.GetSize() : Vector2.Zero;
}

public partial class NinePatchRect : Control
{
    public enum AxisStretchMode : long
    {
        Stretch = 0,
        Tile = 1,
        TileFit = 2,
    }

    public NinePatchRect()
    {
        MouseFilter = MouseFilterEnum.Ignore;
    }

    public event Action TextureChanged { add => AddSignalHandler(SignalName.TextureChanged, value); remove => RemoveSignalHandler(SignalName.TextureChanged, value); }

    public Texture2D? Texture { get; set; }

    public bool DrawCenter { get; set; } = true;

    public Rect2 RegionRect { get; set; }

    public int PatchMarginLeft { get; set; }

    public int PatchMarginTop { get; set; }

    public int PatchMarginRight { get; set; }

    public int PatchMarginBottom { get; set; }

    public AxisStretchMode AxisStretchHorizontal { get; set; }

    public AxisStretchMode AxisStretchVertical { get; set; }

    public int GetPatchMargin(Side margin) => margin switch
    {
        Side.Left => PatchMarginLeft,
        Side.Top => PatchMarginTop,
        Side.Right => PatchMarginRight,
        _ => PatchMarginBottom,
    };

    public void SetPatchMargin(Side margin, int value)
    {
        switch (margin)
        {
            case Side.Left: PatchMarginLeft = value; break;
            case Side.Top: PatchMarginTop = value; break;
            case Side.Right: PatchMarginRight = value; break;
            default: PatchMarginBottom = value; break;
        }
    }

    public new partial class SignalName : Control.SignalName
    {
        public static readonly StringName TextureChanged = "texture_changed";
    }
}

public partial class TextureProgressBar : Range
{
    public enum FillModeEnum : long
    {
        LeftToRight = 0,
        RightToLeft = 1,
        TopToBottom = 2,
        BottomToTop = 3,
        Clockwise = 4,
        CounterClockwise = 5,
        BilinearLeftAndRight = 6,
        BilinearTopAndBottom = 7,
        ClockwiseAndCounterClockwise = 8,
    }

    public int FillMode { get; set; }

    public Texture2D? TextureUnder { get; set; }

    public Texture2D? TextureOver { get; set; }

    public Texture2D? TextureProgress { get; set; }

    public Vector2 TextureProgressOffset { get; set; }

    public Color TintUnder { get; set; } = new(1, 1, 1, 1);

    public Color TintOver { get; set; } = new(1, 1, 1, 1);

    public Color TintProgress { get; set; } = new(1, 1, 1, 1);

    public bool NinePatchStretch { get; set; }

    public float RadialInitialAngle { get; set; }

    public float RadialFillDegrees { get; set; } = 360f;
}

public partial class ColorRect : Control
{
    public Color Color { get; set; } = new(1, 1, 1, 1);

    public new partial class PropertyName : Control.PropertyName
    {
        public static readonly StringName Color = "color";
    }
}

public partial class Panel : Control
{
    public Panel()
    {
        MouseFilter = MouseFilterEnum.Stop;
    }
}

public partial class ReferenceRect : Control
{
    public Color BorderColor { get; set; } = new(1, 0, 0, 1);

    public float BorderWidth { get; set; } = 1f;

    public bool EditorOnly { get; set; } = true;
}

public partial class Separator : Control
{
}

public partial class HSeparator : Separator
{
}

public partial class VSeparator : Separator
{
}
