// Stand-in for the Godot engine's C# API: textures (images kept in memory; nothing is uploaded or drawn).
namespace Godot;

public partial class Texture : Resource
{
}

/// <summary>A plain Texture2D is a blank placeholder of a fixed size (what missing art loads as).</summary>
public partial class Texture2D : Texture
{
    internal static readonly Vector2I PlaceholderSize = new(64, 64);

    public virtual Vector2I GetSize() => PlaceholderSize;

    /// <summary>A copy of the pixels: transparent for a placeholder.</summary>
    public virtual Image GetImage()
    {
        Vector2I size = GetSize();
        return Image.CreateEmpty(size.X, size.Y, false, Image.Format.Rgba8);
    }
}

public partial class ImageTexture : Texture2D
{
    private Image _image = Image.CreateEmpty(0, 0, false, Image.Format.Rgba8);

    public static ImageTexture CreateFromImage(Image image)
    {
        var texture = new ImageTexture();
        texture.SetImage(image);
        return texture;
    }

    public void SetImage(Image image) => _image = (Image)image.Duplicate();

    /// <summary>Replaces the pixels; the new image has the same size and format.</summary>
    public void Update(Image image) => _image = (Image)image.Duplicate();

    public Image.Format GetFormat() => _image.GetFormat();

    public override Vector2I GetSize() => _image.GetSize();

    public override Image GetImage() => (Image)_image.Duplicate();
}

/// <summary>A region of another texture.</summary>
public partial class AtlasTexture : Texture2D
{
    public Texture2D Atlas { get; set; }

    public Rect2 Region { get; set; }

    public bool FilterClip { get; set; }

    public override Vector2I GetSize() =>
        Region.HasArea() ? new Vector2I((int)Region.Size.X, (int)Region.Size.Y) : Atlas?.GetSize() ?? Vector2I.Zero;

    public override Image GetImage()
    {
        if (Atlas == null)
            return base.GetImage();
        Image atlas = Atlas.GetImage();
        if (!Region.HasArea())
            return atlas;
        return atlas.GetRegion(new Rect2I((int)Region.Position.X, (int)Region.Position.Y, (int)Region.Size.X, (int)Region.Size.Y));
    }
}

/// <summary>What a viewport shows: nothing is rendered, so its image is the clear colour (transparent for a transparent background).</summary>
public partial class ViewportTexture : Texture2D
{
    private readonly Viewport _viewport;

    public ViewportTexture()
    {
    }

    internal ViewportTexture(Viewport viewport)
    {
        _viewport = viewport;
    }

    public override Vector2I GetSize()
    {
        if (_viewport == null)
            return Vector2I.Zero;
        Vector2 size = _viewport.GetVisibleRect().Size;
        return new Vector2I((int)size.X, (int)size.Y);
    }

    public override Image GetImage()
    {
        Vector2I size = GetSize();
        bool transparent = _viewport?.TransparentBg ?? false;
        Image image = Image.CreateEmpty(size.X, size.Y, false, transparent ? Image.Format.Rgba8 : Image.Format.Rgb8);
        if (!transparent)
            image.Fill(RenderingServer.DefaultClearColor);
        return image;
    }
}
