// Stand-in for the Godot engine's C# API: controls that show a texture or a colour (TextureRect, TextureButton, NinePatchRect, ColorRect, Panel...).
namespace Godot;

public partial class TextureRect : Control
{
    /// <summary>
    /// Only two expand modes exist in this stub; Godot also has the fit-width and fit-height modes,
    /// which size the rect from the texture's aspect ratio.
    /// </summary>
    public enum ExpandModeEnum : long
    {
        KeepSize = 0,
        IgnoreSize = 1,
    }

    public enum StretchModeEnum : long
    {
        KeepAspectCentered = 5,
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

    private protected override Vector2 OwnMinimumSize() =>
        _texture != null && ExpandMode == ExpandModeEnum.KeepSize ? (Vector2)_texture.GetSize() : Vector2.Zero;

    public new partial class PropertyName : Control.PropertyName
    {
    }
}

public partial class NinePatchRect : Control
{
    public NinePatchRect()
    {
        MouseFilter = MouseFilterEnum.Ignore;
    }
}

public partial class ColorRect : Control
{
    public Color Color { get; set; } = new(1, 1, 1, 1);

    public new partial class PropertyName : Control.PropertyName
    {
    }
}

public partial class Panel : Control
{
    public Panel()
    {
        MouseFilter = MouseFilterEnum.Stop;
    }
}
