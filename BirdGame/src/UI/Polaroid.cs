/*
 * Shows a Photograph in a polaroid frame, with an optional shimmer shader. SetPhotograph passes
 * the photo to the child overlay and copies its image into one reused ImageTexture, which _Ready
 * assigns to the image rect. _EnterTree keeps the rect's ShaderMaterial, if it has one, and then
 * removes it. ShowShimmer restores that material only when shimmer is requested and reduced motion
 * is off.
 */
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVikGodot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class Polaroid : Control
{
    private readonly ParentCore _core = new();
    private readonly CachedNode<TextureRect> _imageTextureRect = new("PolaroidFrame/Image");
    private readonly CachedNode<PolaroidOverlay> _polaroidOverlay = new("PolaroidFrame/Image/Overlay");

    private ImageTexture _imageTexture = new();
    private GameCoreState CoreState => _core.State(this);

    public Photograph Photograph { get; private set; } = Photograph.CreateEmpty("EMPTY");

    private Vector2 _desiredSize;

    private ShaderMaterial? _shaderMaterial;
    public Vector2 DesiredSize
    {
        get => _desiredSize;
        set
        {
            _desiredSize = value;
            // Centering the pivot makes scaling and rotation happen around the middle of the
            // polaroid. The new size is applied deferred rather than immediately.
            PivotOffset = value / 2;
            SetDeferred(PropertyName.Size, DesiredSize);
        }
    }

    public Vector2 ImageRealSize => _imageTexture.GetSize();

    public override void _Ready()
    {
        UpdateVisuals();
    }

    public override void _EnterTree()
    {
        if (_imageTextureRect.Get(this).Material is ShaderMaterial shaderMaterial)
        {
            _shaderMaterial = shaderMaterial;
        }

        // Because the material has just been stored, this clears it from the rect, so shimmer
        // stays off until ShowShimmer(true) is called.
        ShowShimmer(false);
    }

    private void UpdateVisuals()
    {
        _imageTextureRect.Get(this).Texture = _imageTexture;
    }

    public void SetPhotograph(Photograph photo)
    {
        Photograph = photo;
        _polaroidOverlay.Get(this).SetPhotograph(Photograph);
        // Godot's Update only accepts an image with the same size and format as the texture. For
        // example, a 640x480 RGBA8 image replacing another 640x480 RGBA8 image is updated in
        // place, while any mismatch goes through SetImage instead.
        if (_imageTexture.GetSize() == photo.Image.GetSize() && _imageTexture.GetFormat() == photo.Image.GetFormat())
        {
            _imageTexture.Update(photo.Image);
        }
        else
        {
            _imageTexture.SetImage(photo.Image);
        }
    }

    public void ShowShimmer(bool shouldShimmer)
    {
        if (shouldShimmer && !CoreState.SerializedState.Settings.ReducedMotion)
        {
            _imageTextureRect.Get(this).Material = _shaderMaterial;
        }
        else
        {
            _imageTextureRect.Get(this).Material = null;
        }
    }
}
