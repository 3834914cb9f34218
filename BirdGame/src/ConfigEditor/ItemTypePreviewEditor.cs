/*
 * Shows a live thumbnail preview of an item type config inside a Godot control. Initialize builds
 * a client item from the config. Entering the tree, or any change to the config's thumbnail
 * offset, swivel angles or scale seen by the per-frame check, regenerates the thumbnail. The
 * resulting image is copied into a child TextureRect through a callback.
 */
using BirdGame.Core;
using BirdGame.Items;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.ConfigEditor;

public partial class ItemTypePreviewEditor : Control, ICanInitializeFromConfig
{
    private readonly ParentCore _core = new ParentCore();

    private BirdGame.Items.ClientItem? _item;
    private ItemType? _itemTypeConfig;

    private readonly WelteVikGodot.Core.CachedNode<TextureRect> _textureRect = new("Control/TextureRect");
    private ThumbnailInfo _thumbnailInfo;

    private GameCoreState CoreState => _core.State(this);

    public bool Initialize(Config config)
    {
        // Other config kinds are rejected and no item is built, so Refresh and _Process do
        // nothing.
        if (config is not ItemType itemType)
            return false;
        _item = new ItemId(itemType.UidAsEnum(), AnyConfigEnum.None).ClientItem();
        _itemTypeConfig = itemType;
        return true;
    }

    public override void _EnterTree()
    {
        // _item may still be null here, and then both thumbnail calls are skipped.
        Refresh();
    }

    public override void _Process(double delta)
    {
        if (_itemTypeConfig == null)
            return;
        var newThumbnailInfo = new ThumbnailInfo(_itemTypeConfig.ThumbnailPositionOffset, _itemTypeConfig.ThumbnailSwivelAnglesDegrees, _itemTypeConfig.ThumbnailScale);
        // A change to any of the three fields triggers one regeneration, and the stored copy then
        // matches until the next edit.
        if (newThumbnailInfo != _thumbnailInfo)
            Refresh();
        _thumbnailInfo = newThumbnailInfo;
    }

    private void Refresh()
    {
        _item?.RegenerateThumbnail(CoreState.ThumbnailGenerator);
        var textureRect = _textureRect.Get(this);
        _item?.Thumbnail(CoreState.ThumbnailGenerator, image =>
        {
            // The texture is only set while the captured node is still valid when the image is
            // delivered.
            if (textureRect.IsValid())
                textureRect.Texture = ImageTexture.CreateFromImage(image);
        });
    }

    /// <summary>
    /// Being a record struct, it compares all three fields by value in _Process.
    /// </summary>
    private readonly record struct ThumbnailInfo(WelteVikGodot.Configuration.SerializedVector3 Offset,
        WelteVikGodot.Configuration.SerializedVector3 SwivelAngle,
        float Scale);
}
