/*
 * Shows one apparel cosmetic for a given slot as a button. SetConfig stores the item's enum id,
 * which then drives the equipped check against the save file, the config lookup and the thumbnail.
 * Each _Process2 call, once the button is visible in the tree, it asks the shared thumbnail
 * generator for an image keyed by "Apparel_" plus the id, and assigns the result to the image
 * rect.
 */
using BirdGame.Core;
using Godot;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Cosmetic;

public partial class CosmeticButtonApparel : CosmeticButtonBase, ICosmeticButton<CosmeticApparel>
{

    [Export] private ApparelSlot _slot;
    private CosmeticApparelEnum _uid;
    /// <summary>
    /// Set before the request is made, so each button asks for its thumbnail at most once, even if
    /// no image ever comes back.
    /// </summary>
    private bool _hasRequestedThumbnail = false;

    private readonly CachedNode<TextureRect> _thumbnailTextureRect = new("ImageHolder/Image");
    public TextureRect ThumbnailTextureRect => _thumbnailTextureRect.Get(this);

    public void SetConfig(CosmeticApparel config)
    {
        if (config == null)
        {
            // A null config leaves _uid unchanged, which is the enum's default if no earlier
            // config was set.
            return;
        }

        _uid = config.UidAsEnum();
    }

    private ThumbnailInfo GetThumbnailInfo()
    {
        // The lambda reads _uid and _slot only when it is invoked, building a scaled preview
        // instance of this item.
        return new ThumbnailInfo(_ =>
        {
            var apparel = ApparelController.CreateInstance(_uid);

            // Some specifc adjustments for a few of the cosmetics,
            // so that they render in the preview
            if (_slot == ApparelSlot.Hat)
            {
                apparel.Scale = new Vector3(0.35f, 0.35f, 0.35f);
                apparel.Position = new Vector3(0,.05f,0);
            }

            if (_slot == ApparelSlot.Shirt)
            {
                apparel.Scale = new Vector3(0.35f, 0.35f, 0.35f);
                apparel.Position = new Vector3(0,.05f,0);
            }
            return apparel;

        }, "Apparel_" + _uid);
    }

    public override bool IsCurrentlyEquipped()
    {
        // True only when the id saved for this button's slot equals this button's id.
        var currentCosmeticUid = CoreState.SerializedState.SaveFile.Cosmetics.ApparelIndex(_slot);
        return currentCosmeticUid == _uid;
    }

    public override ICosmeticConfig GetCosmeticConfig()
    {
        return _uid.ReadOrDefault();
    }

    protected override void AfterUpdateDisplay()
    {
    }
    
    private void GenerateThumbnailIfNotAlready()
    {
        if (_hasRequestedThumbnail)
        {
            return;
        }
        
        _hasRequestedThumbnail = true;

        if (ThumbnailTextureRect.Texture == null)
        {
            // The callback checks IsValid before writing to this node, since the node may be freed
            // before the image arrives.
            var thumbnailTextureRect = ThumbnailTextureRect;
        
            CoreState.ThumbnailGenerator.GetOrGenerateThumbnail(GetThumbnailInfo(), image =>
            {
                if (thumbnailTextureRect.IsValid())
                {
                    thumbnailTextureRect.Texture = ImageTexture.CreateFromImage(image);
                }
            });
        }
    }

    public override void _Process2(double delta)
    {
        IsFocusedOrHovered();
        // Thumbnail work waits until the button is actually shown.
        if (!_hasRequestedThumbnail && this.IsVisibleInTree())
        {
            GenerateThumbnailIfNotAlready();
        }
    }

    
}
