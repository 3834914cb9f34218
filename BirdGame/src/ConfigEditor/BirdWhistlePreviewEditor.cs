/*
 * Shows a live thumbnail preview of a bird species' whistle colours inside a Godot editor control.
 * Initialize accepts only BirdSpecies configs, builds the matching client item and keeps a copy of
 * its colours. Each frame, _Process compares that copy with the live colours and calls Refresh on
 * any change, which rebuilds the thumbnail and shows it in the child TextureRect.
 */
using System.Linq;
using Godot;
using BirdGame.Core;
using BirdGame.Items;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikGodot.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.ConfigEditor;

public partial class BirdWhistlePreviewEditor : Control, ICanInitializeFromConfig
{
    private readonly ParentCore _core = new();
    private readonly CachedNode<TextureRect> _textureRect = new("TextureRect");
    private ClientItem? _item;
    private BirdSpecies? _speciesConfig;
    private SerializedColorRgb[] _existingColors = System.Array.Empty<SerializedColorRgb>();

    private GameCoreState CoreState => _core.State(this);

    public bool Initialize(WelteVikCore.Configuration.Config config)
    {
        if (config is not BirdSpecies species)
        {
            return false;
        }

        _item = new ItemId(ItemTypeEnum.Bird, (AnyConfigEnum)species.Uid()).ClientItem();
        _speciesConfig = species;
        // ToArray takes a separate copy, so later edits to WhistleColors appear as differences in
        // _Process.
        _existingColors = species.WhistleColors.ToArray();

        return true;
    }

    public override void _EnterTree()
    {
        Refresh();
    }

    public override void _Process(double delta)
    {
        if (_speciesConfig == null)
        {
            return;
        }

        // The length check comes first so that the element loop below never indexes past either
        // array.
        if (_existingColors.Length != _speciesConfig.WhistleColors.Length)
        {
            _existingColors = _speciesConfig.WhistleColors.ToArray();
            Refresh();
            return;
        }

        for (int i = 0; i < _existingColors.Length; ++i)
        {
            if (_existingColors[i] != _speciesConfig.WhistleColors[i])
            {
                _existingColors = _speciesConfig.WhistleColors.ToArray();
                Refresh();
                return;
            }
        }
    }

    private void Refresh()
    {
        // The stripe texture is cleared before regenerating, so the new thumbnail is not built on
        // one made from the old colours.
        _speciesConfig?.ClearStripeTexture();
        _item?.RegenerateThumbnail(CoreState.ThumbnailGenerator);
        
        TextureRect rect = _textureRect.Get(this);
        _item?.Thumbnail(CoreState.ThumbnailGenerator, image =>
        {
            // The thumbnail callback may run later, so the rect is checked before its texture is
            // set.
            if (rect.IsValid())
            {
                rect.Texture = ImageTexture.CreateFromImage(image);
            }
        });
    }
}
