using System.Text;
using BirdGameData.Serialization;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;

namespace BirdGameData.Core;

/// <summary>
/// The JsonProperty keys below are the serialized field names, so renaming one stops existing
/// species data from loading into it.
/// </summary>
[CustomEditor("res://Scenes/ConfigEditor/BirdWhistlePreviewEditor.tscn")]
[SerializedTypeId("BirdSpecies")]
public class BirdSpecies : Config
{
    [JsonProperty("display_name")] public LocalizedStringReference BirdNameLocalized { get; set; }

    [JsonProperty("scientific_name")] public string ScientificName { get; set; } = string.Empty;

    [JsonProperty("sex")] public BirdSex Sex { get; set; }

    /// <summary>
    /// When true, birds will not spawn naturally in the wild.
    /// </summary>
    [JsonProperty("do_not_spawn")] public bool DoNotSpawn { get; set; }

    /// <summary>
    /// Birds are less scary when they cannot see you. The default value is 7.5f.
    /// </summary>
    [JsonProperty("view_distance")] public float ViewDistance { get; set; } = 7.5f;

    [JsonProperty("dimensions")] public BirdDimensionsForAllPoses Dimensions { get; set; }

    [JsonProperty("flap_animation_speed")] public float FlapAnimationSpeed { get; set; } = 10f;
    [JsonProperty("mockup_texture")] public ResourceReference<Texture2D> MockupTexture { get; set; } = new(string.Empty);

    [JsonProperty("preferred_biomes")] public BiomeEnum[] PreferredBiomes { get; set; } = [];
    [JsonProperty("preferred_seeds")] public SeedTypeEnum[] PreferredSeeds { get; set; } = [];

    /// <summary>
    /// Derived from PerchPointWeightedPreference in array order and not serialized. Duplicate perch
    /// types are not removed.
    /// </summary>
    [JsonIgnore] public IEnumerable<PerchPointTypeEnum> SupportedPerchPoints =>
        PerchPointWeightedPreference.Select(a => a.PerchPointType);

    [JsonProperty("description")] public LocalizedStringReference DescriptionLocalized { get; set; }

    [JsonProperty("rarity")] public RarityEnum Rarity { get; set; } = RarityEnum.None;

    [JsonProperty("tweet_sounds")]
    public ResourceReference<AudioStream>[] TweetSounds { get; set; } = [];

    [JsonProperty("flap_sound")]
    public ResourceReference<AudioStream> FlapSound { get; set; } =
        new("res://Art/Sounds/bird-fly-continuous.ogg");

    [JsonProperty("peck_sound")]
    public ResourceReference<AudioStream> PeckSound { get; set; } = new("res://Art/Sounds/Peck/peck_1.ogg");

    [JsonProperty("stat_fly_speed")] public float StatFlySpeed { get; set; } = 20;

    [JsonProperty("stat_ground_move_speed")]
    public float StatGroundMoveSpeed { get; set; } = 5;

    [JsonProperty("stat_linger_time")] public RandomizedBirdStat StatLingerTime { get; set; } = new(5, 1);

    [JsonProperty("stat_migration_time")]
    public RandomizedBirdStat StatMigrationTime { get; set; } = new(45, 15);

    /// <summary>
    /// After a session, if more birds are added, a new group of birds will spawn at the chosen location
    /// </summary>
    [JsonProperty("stat_preferred_group_size")]
    public int StatPreferredGroupSize { get; set; } = 3;

    [JsonProperty("stat_tweet_wait_time")]
    public RandomizedBirdStat StatTweetWaitTime { get; set; } = new(10, 6);

    /// <summary>
    /// This chooses how long to wait *between* thinks.
    /// If the bird rolls "wander", it will next pick a random wander target, and then stall here for this wait time.
    /// </summary>
    [JsonProperty("stat_wander_time")]
    public RandomizedBirdStat StatWanderStallTime { get; set; } = new(1, 0.15f);

    [JsonProperty("supported_perch_points_weights")]
    public PerchPointAndWeight[] PerchPointWeightedPreference { get; set; } = [];

    [JsonProperty("visuals_scene")]
    public PackedSceneReferenceTyped<Node3D> BirdVisualsScene { get; set; } = new();

    [JsonProperty("idle_animation")]
    public BirdIdleAnimationType BirdIdleAnimation { get; set; }

    #region Editor

    [JsonProperty("head_texture")] public ResourceReference<Texture2D> HeadTexture { get; set; } = new();

    [JsonProperty("body_texture")] public ResourceReference<Texture2D> BodyTexture { get; set; } = new();

    [JsonProperty("whistle_colors")] public SerializedColorRgb[] WhistleColors { get; set; } = [];

    /// <summary>
    /// Cached editor texture
    /// </summary>
    private Texture2D _stripeTexture = null!;

    [JsonIgnore]
    public Texture2D StripeTexture
    {
        // Built on first read and kept until ClearStripeTexture is called, so edits to
        // WhistleColors don't show until then.
        get
        {
            if (_stripeTexture != null)
                return _stripeTexture;
            _stripeTexture = GenerateStripeTexture();
            return _stripeTexture;
        }
    }

    private Texture2D GenerateStripeTexture()
    {
        Image colorImage = new();

        // The image should always be rebuilt
        colorImage.SetData(32, 32, false, Image.Format.Rgb8, new byte[32 * 32 * 3]);
        // White background, which stays visible when WhistleColors is empty.
        colorImage.FillRect(new(0, 0, 32, 32), Colors.White);

        // Fill rectangle in each part of the texture with a distinct whistle color.
        if (WhistleColors.Length > 0)
        {
            // Integer division. With 3 colors, slice is 10. Each fill runs from its start row to
            // the bottom, so later colors paint over earlier ones: rows 0-9, 10-19, then 20-31.
            // The last color gets 12 rows. Above 32 colors, slice is 0 and the last color covers
            // everything.
            int slice = 32 / WhistleColors.Length;

            for (int i = 0; i < WhistleColors.Length; i++)
            {
                var fillColor = WhistleColors[i].ToColor();
                colorImage.FillRect(new(new(0, i * slice), new(32, 32)), fillColor);
            }
        }

        return ImageTexture.CreateFromImage(colorImage);
    }

    /// <summary>
    /// Call after changing WhistleColors so the next StripeTexture read regenerates the image.
    /// </summary>
    public void ClearStripeTexture()
    {
        _stripeTexture = null!;
    }
    #endregion

    #region Functions

    /// <summary>
    /// A count of zero or less shows the gray hidden placeholder instead of the description. The
    /// result always ends with a line break from AppendLine.
    /// </summary>
    public string DescriptionRichText(int numberOfFilledGuidebookSlots, LocaleEnum locale)
    {
        StringBuilder text = new();
        if (numberOfFilledGuidebookSlots > 0)
        {
            text.AppendLine(DescriptionLocalized.Translated(locale));
        }
        else
        {
            var hidden = SerializationConstants.Translated("guidebook.hidden_description", locale);
            text.AppendLine(
                RichTextGray(hidden)
            );
        }

        return text.ToString();
    }

    /// <summary>
    /// BBCode color tag for Godot rich text labels.
    /// </summary>
    private string RichTextGray(TranslatedString text) => $"[color=8a8570]{text}[/color]";

    public string RichTextHeader(TranslatedString text) => $"[font_size=40][b]{text}[/b][/font_size]";

    /// <summary>
    /// All three must hold. An empty PreferredBiomes or an unreadable rarity keeps the species from
    /// spawning, even with DoNotSpawn false.
    /// </summary>
    public bool CanSpawn() => DoNotSpawn is false && Rarity.Read() is not null && PreferredBiomes.Length > 0;

    /// <summary>
    /// Perch descriptors come first, then seed perch descriptors. Entries whose Read() returns null
    /// are skipped.
    /// </summary>
    private IEnumerable<PerchPointDescriptor> CalculateSupportedPerchTypes()
    {
        foreach (var perch in SupportedPerchPoints)
        {
            var readPerch = perch.Read();
            if (readPerch is not null)
                yield return readPerch.Descriptor();
        }

        foreach (var seed in PreferredSeeds)
        {
            var readSeed = seed.Read();
            if (readSeed is not null)
                yield return readSeed.PerchDescriptor();
        }
    }

    private PerchPointDescriptor[]? _cachedSupportedPerchTypes = null;

    /// <summary>
    /// Because this uses serialized bird stats, it will need to be setup at some other point
    /// so it can use the bird field. This is done in each Guide's Setup(),
    /// which is probably too late, because the guide becomes available during the StartGame screen.
    /// </summary>
    public PerchPointDescriptor[] SupportedPerchTypes()
    {
        _cachedSupportedPerchTypes = CalculateSupportedPerchTypes().ToArray();
        return _cachedSupportedPerchTypes;
    }

    /// <summary>
    /// Returns null when no tweet sounds are configured, so callers must handle a silent species.
    /// </summary>
    public AudioStream GetTweet(NoiseBasedRng random)
    {
        if (TweetSounds.Length == 0)
            return null;
        return random.GetRandomElement(TweetSounds);
    }

    /// <summary>
    /// The whistle item is keyed by this species' own Uid.
    /// </summary>
    public ItemId GetWhistleItemId() => new(
        ItemTypeEnum.Whistle,
        (AnyConfigEnum)Uid()
    );

    /// <summary>
    /// The weight is divided by the largest weight in the list. With weights 2 and 4, the type
    /// weighted 2 gives 0.5. The first matching entry wins, and unlisted types give 0.
    /// </summary>
    public float NormalizedPerchPreference(PerchPointTypeEnum targetType)
    {
        if (PerchPointWeightedPreference.Length == 0)
            return 0;

        float max = PerchPointWeightedPreference.Max(a => a.Weight);
        foreach (var preferenceAndWeight in PerchPointWeightedPreference)
            if (preferenceAndWeight.PerchPointType == targetType)
                return preferenceAndWeight.Weight / max;

        return 0;
    }
    #endregion
}
