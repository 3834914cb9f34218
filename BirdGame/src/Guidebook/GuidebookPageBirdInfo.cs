/*
 * Fills a guidebook page with the bird that the guidebook state has open, and wires that page's
 * buttons. Initialize reads the current bird spread and copies the bird's text, mockup and biome
 * icon into cached child nodes. It stores the bird and biome in fields, then requests whistle and
 * seed thumbnails that arrive through callbacks. The handlers hooked up in _EnterTree use those
 * stored fields to jump to the biome page, play a call, or open an equip popup. _Process keeps the
 * call button in step with playback.
 */
using BirdGame.Core;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using System.Linq;


namespace BirdGame.Guidebook;


/// <summary>
/// Page side shown when a bird is clicked.
/// </summary>
public partial class GuidebookPageBirdInfo : GuidebookPage
{
    private readonly CachedNode<Button> _biomeButton = new ("BirdDescription/VBoxContainer/InfoIcons/BiomeButton");
    private readonly CachedNode<TextureRect> _biomeIcon = new ("BirdDescription/VBoxContainer/InfoIcons/BiomeButton/VStack/BiomeIcon");
    private readonly CachedNode<Button> _birdcallButton = new ("BirdDescription/VBoxContainer/InfoIcons/BirdCallButton");
    private readonly CachedNode<AudioStreamPlayer> _birdCallPlayer = new ("BirdDescription/VBoxContainer/InfoIcons/BirdCallButton/BirdCallPlayer");
    private readonly CachedNode<RichTextLabel> _description = new ("BirdDescription/VBoxContainer/Description");
    private readonly CachedPackedScene<HotbarEquipPopup> _equipPopup = new ("res://Scenes/UI/EquipPopup.tscn");
    private readonly CachedNode<TextureRect> _mockupTextureRect = new ("Mockup");
    private readonly CachedNode<Label> _rarityLabel = new ("BirdDescription/VBoxContainer/Rarity");
    private readonly CachedNode<Label> _scientificNameLabel = new ("BirdDescription/VBoxContainer/ScientificName");
    private readonly CachedNode<Button> _seedButton = new ("BirdDescription/VBoxContainer/InfoIcons/SeedButton");
    private readonly CachedNode<Button> _whistleButton = new ("BirdDescription/VBoxContainer/InfoIcons/WhistleButton");
    private readonly CachedNode<TextureRect> _seedThumbnailTextureRect = new ("BirdDescription/VBoxContainer/InfoIcons/SeedButton/VStack/SeedThumbnailTextureRect");
    private readonly CachedNode<Label> _title = new ("BirdDescription/VBoxContainer/Icons/Title");
    private readonly CachedNode<TextureRect> _whistleThumbnailTextureRect = new ("BirdDescription/VBoxContainer/InfoIcons/WhistleButton/VStack/WhistleThumbnailTextureRect");
    /// <summary>
    /// Set only by Initialize, so they stay null until a bird spread has been shown; the handlers
    /// and item helpers check for null before using them.
    /// </summary>
    private Biome _biome = null!;
    private BirdSpecies _bird = null!;


    public override void Initialize(LeftOrRight side)
    {
        GuidebookState state = CoreState.CurrentGuidebookUiState;
        // On any other page type this returns early, leaving the labels and fields from the
        // previous bird untouched.
        if (state.CurrentPage is not GuidebookSpreadBird pageInfo)
        {
            return;
        }

        BirdSpecies bird = pageInfo.BirdSpecies;
        LocaleEnum locale = CoreState.SerializedState.Settings.Locale;
        _scientificNameLabel.Get(this).Text = bird.ScientificName;
        _rarityLabel.Get(this).Text = CoreState.Translated(bird.Rarity.ReadOrDefault().RarityNameLocalized);
        // The filled-entry count for this bird is passed in, so the description text can depend on
        // the player's progress.
        _description.Get(this).Text = bird.DescriptionRichText(state.CountFilledEntriesForBird(bird.UidAsEnum()), locale);
        _title.Get(this).Text = bird.BirdNameLocalized.Translated(locale);
        _mockupTextureRect.Get(this).Texture = bird.MockupTexture;
        _biomeIcon.Get(this).Texture = pageInfo.OwningBiome.Icon;
        // Stops a call still playing from the previously shown bird.
        _birdCallPlayer.Get(this).Stop();
        _biome = pageInfo.OwningBiome;
        _bird = pageInfo.BirdSpecies;
        Inventory inventory = CoreState.SerializedState.SaveFile.Inventory;
        // The whistle button is enabled only when the inventory holds this bird's whistle; the
        // seed button is never disabled here.
        _whistleButton.Get(this).Disabled = !inventory.HasItem(CurrentBirdWhistle());
        TextureRect seedThumbnailTextureRect = _seedThumbnailTextureRect.Get(this);
        // Cleared first so the previous bird's thumbnail is not shown while the new one is
        // generated; if ClientItem returns null, it stays empty.
        seedThumbnailTextureRect.Texture = null;
        // The callback may run after this method returns, so it writes to the captured local and
        // checks IsValid in case the node was freed in the meantime.
        CurrentBirdPreferredSeed().ClientItem()?.Thumbnail(CoreState.ThumbnailGenerator, image =>
        {
            if (seedThumbnailTextureRect.IsValid())
            {
                seedThumbnailTextureRect.Texture = ImageTexture.CreateFromImage(image);
            }
        });

        TextureRect whistleThumbnailTextureRect = _whistleThumbnailTextureRect.Get(this);
        whistleThumbnailTextureRect.Texture = null;
        CurrentBirdWhistle().ClientItem()?.Thumbnail(CoreState.ThumbnailGenerator, image =>
        {
            if (whistleThumbnailTextureRect.IsValid())
            {
                whistleThumbnailTextureRect.Texture = ImageTexture.CreateFromImage(image);
            }
        });
    }

    /// <summary>
    /// Builds the whistle item from the Whistle type and the bird's uid; returns ItemId.Empty when
    /// no bird has been set.
    /// </summary>
    private ItemId CurrentBirdWhistle()
    {
        return _bird == null ?
            ItemId.Empty :
            new(ItemTypeEnum.Whistle, (AnyConfigEnum)_bird.Uid());
    }

    /// <summary>
    /// Only the first of the bird's preferred seeds is used.
    /// </summary>
    private ItemId CurrentBirdPreferredSeed()
    {
        return _bird == null ?
            ItemId.Empty :
            _bird.PreferredSeeds.FirstOrDefault().ReadOrDefault().GetItemId();
    }

    public override void _EnterTree()
    {
        // The handlers read _bird and _biome, so they act on whichever bird Initialize last
        // stored.
        _biomeButton.Get(this).Pressed += GoToBiome;
        _birdcallButton.Get(this).Pressed += PlayBirdCall;
        _seedButton.Get(this).Pressed += EquipSeeds;
        _whistleButton.Get(this).Pressed += EquipWhistle;
    }

    private void EquipSeeds()
    {
        ItemId itemId = CurrentBirdPreferredSeed();
        // Unequips the item first if it is equipped, then opens the popup anchored at the seed
        // button for that same item.
        CoreState.SerializedState.SaveFile.Inventory.RemoveItemIfEquipped(itemId);
        CoreState.PopupManager.OpenPopup<HotbarEquipPopup>(_equipPopup, this, _seedButton.Get(this))
            .Initialize(itemId);
    }

    private void EquipWhistle()
    {
        ItemId itemId = CurrentBirdWhistle();
        // Same steps as EquipSeeds, but for the bird's whistle and anchored at the whistle button.
        CoreState.SerializedState.SaveFile.Inventory.RemoveItemIfEquipped(itemId);
        CoreState.PopupManager.OpenPopup<HotbarEquipPopup>(_equipPopup, this, _whistleButton.Get(this))
            .Initialize(itemId);
    }

    public override void _Process(double delta)
    {
        // Checked every frame, so a call cannot be restarted while one is still playing.
        _birdcallButton.Get(this).Disabled = _birdCallPlayer.Get(this).IsPlaying();
    }

    private void PlayBirdCall()
    {
        if (_bird is null)
        {
            return;
        }
        // Each press may pick a different call, drawn through Global.DirtyRandom.
        _birdCallPlayer.Get(this).Stream = _bird.GetTweet(Global.DirtyRandom);
        _birdCallPlayer.Get(this).Play();
    }

    private void GoToBiome()
    {
        GuidebookState state = CoreState.CurrentGuidebookUiState;
        // Does nothing until Initialize has stored a biome.
        if (_biome is not null)
        {
            state.GoToBiomePage(_biome);
        }
    }

    public override Control GetDefaultFocusNode()
    {
        return _biomeButton.Get(this);
    }
}
