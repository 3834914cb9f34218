/*
 * Holds the player's preferences as opt-in JSON: only properties marked JsonProperty are written
 * to settings.json under their JSON key, and a key missing from the file leaves the property at
 * its initializer. DynamicSetting puts a property in a settings screen category with its text ids,
 * and SettingsRange gives its slider bounds and step. Settings derives from this record to add
 * events, look sensitivity math and keybind handling. Its InvokeChangedForAllSettings walks these
 * JsonProperty members by reflection to announce each one.
 */
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikGodot.DataContainers;

namespace BirdGameData.Serialization;

/// <summary>
/// The player's settings as saved to settings.json. Members with DynamicSetting appear in the
/// settings screen. Only members with JsonProperty are saved.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public record SerializableSettings : SettingsBlob
{
    // General

    [JsonProperty("locale")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__language, LocalizationTableIds.None)]
    public LocaleEnum Locale { get; set; } = LocaleEnum.None;

    /// <summary>
    /// No initializer, so telemetry stays off (false) until the player turns it on.
    /// </summary>
    [JsonProperty("allow_telemetry")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__send_anonymous_data, LocalizationTableIds.None)]
    public bool AllowTelemetry { get; set; }

    /// <summary>
    /// Newtonsoft writes enums as their number unless a string converter is attached, so reordering
    /// VoiceMode's members could change what saved files mean.
    /// </summary>
    [JsonProperty("voice_mode")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__voice_mode, LocalizationTableIds.None)]
    public VoiceMode VoiceMode { get; set; } = VoiceMode.PushToTalk;

    /// <summary>
    /// Toggle by default, unlike crouch and sprint, which default to Hold.
    /// </summary>
    [JsonProperty("camera_mode")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__camera_scope_mode, LocalizationTableIds.None)]
    public CameraMode CameraMode { get; set; } = CameraMode.Toggle;

    /// <summary>
    /// Hold by default, like SprintMode; the two are stored and changed separately.
    /// </summary>
    [JsonProperty("crouch_mode")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__crouch_mode, LocalizationTableIds.None)]
    public HoldOrToggle CrouchMode { get; set; } = HoldOrToggle.Hold;

    [JsonProperty("sprint_mode")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__sprint_mode, LocalizationTableIds.None)]
    public HoldOrToggle SprintMode { get; set; } = HoldOrToggle.Hold;

    /// <summary>
    /// Multiplied by 0.003 radians per pixel in Settings.CalculateMouseSensitivity: at the default
    /// 1 and unscoped, a 100-pixel mouse move turns 0.3 radians.
    /// </summary>
    [JsonProperty("mouse_sensitivity")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__look_sensitivity, LocalizationTableIds.None)]
    [SettingsRange(Min = 0.1f, Max = 3f, Step = 0.05f)]
    public float MouseSensitivity { get; set; } = 1f;

    /// <summary>
    /// A multiplier applied only while scoped, to both mouse and thumbstick look: with
    /// MouseSensitivity 1 and this at 0.5, the mouse gives 0.003 × 1 × 0.5 = 0.0015 radians per
    /// pixel.
    /// </summary>
    [JsonProperty("scoped_sensitivity")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__scoped_sensitivity, LocalizationTableIds.None)]
    [SettingsRange(Min = 0.1f, Max = 1f, Step = 0.05f)]
    public float ScopedSensitivity { get; set; } = 0.5f;

    /// <summary>
    /// Bools without an initializer, like this and InvertY, load as false when their key is absent.
    /// </summary>
    [JsonProperty("invert_x")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__invert_horizontal, LocalizationTableIds.None)]
    public bool InvertX { get; set; }

    [JsonProperty("invert_y")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__invert_vertical, LocalizationTableIds.None)]
    public bool InvertY { get; set; }

    /// <summary>
    /// True unless the player turns it off; a settings.json written without this key also loads as
    /// true.
    /// </summary>
    [JsonProperty("hand_bobbing")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__hand_bobbing, LocalizationTableIds.None)]
    public bool HandBobbing { get; set; } = true;

    [JsonProperty("remember_camera_scope")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__remember_scope_level, LocalizationTableIds.None)]
    public bool RememberCameraScope { get; set; } = true;

    /// <summary>
    /// Stored independently of RememberCameraScope.
    /// </summary>
    [JsonProperty("remember_binocular_scope")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__remember_binocular_scope_level, LocalizationTableIds.None)]
    public bool RememberBinocularScope { get; set; } = true;

    [JsonProperty("smooth_scroll")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__smooth_zoom, LocalizationTableIds.None)]
    public bool SmoothScroll { get; set; } = true;

    [JsonProperty("show_nameplates")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__show_nameplates, LocalizationTableIds.None)]
    public bool ShowNameplates { get; set; } = true;

    /// <summary>
    /// The JSON key differs from the property name: settings.json holds show_crosshair, while
    /// ValueChanged reports IsCrosshairVisible, because SettingsBlob raises it with the property's
    /// name.
    /// </summary>
    [JsonProperty("show_crosshair")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__show_crosshair, LocalizationTableIds.None)]
    public bool IsCrosshairVisible { get; set; } = true;

    /// <summary>
    /// Off by default, like the other bools without an initializer.
    /// </summary>
    [JsonProperty("allow_console")]
    [DynamicSetting(SettingsCategoryType.General, LocalizationTableIds.settings__general__allow_console, LocalizationTableIds.None)]
    public bool AllowConsole { get; set; }

    // Graphics

    [JsonProperty("window_mode")]
    [DynamicSetting(SettingsCategoryType.Graphics, LocalizationTableIds.settings__graphics__window_mode, LocalizationTableIds.None)]
    public FullscreenMode WindowMode { get; set; } = FullscreenMode.WindowedFullscreen;

    /// <summary>
    /// The fraction of the window's resolution that the world is rendered at.
    /// </summary>
    [JsonProperty("viewport_scale")]
    [DynamicSetting(SettingsCategoryType.Graphics, LocalizationTableIds.settings__graphics__resolution, LocalizationTableIds.settings__graphics__resolution__description)]
    [SettingsRange(Min = 0.25f, Max = 1f, Step = 0.05f)]
    public float ViewportScale { get; set; } = 1f;

    /// <summary>
    /// The slider steps by 1 from 50 to 110; the value stays a float so SettingsBlob's GetFloat and
    /// SetFloat can drive it.
    /// </summary>
    [JsonProperty("fov")]
    [DynamicSetting(SettingsCategoryType.Graphics, LocalizationTableIds.settings__graphics__fov, LocalizationTableIds.None)]
    [SettingsRange(Min = 50f, Max = 110f, Step = 1f, RoundToWholeNumbers = true)]
    public float Fov { get; set; } = 75f;

    /// <summary>
    /// How far away small details (grass, props) stay visible, in metres.
    /// </summary>
    [JsonProperty("detail_distance")]
    [DynamicSetting(SettingsCategoryType.Graphics, LocalizationTableIds.settings__graphics__detail_distance, LocalizationTableIds.None)]
    [SettingsRange(Min = 10f, Max = 200f, Step = 5f, RoundToWholeNumbers = true)]
    public float DetailDistance { get; set; } = 60f;

    /// <summary>
    /// The camera's far plane, in metres.
    /// </summary>
    [JsonProperty("draw_distance")]
    [DynamicSetting(SettingsCategoryType.Graphics, LocalizationTableIds.settings__draw_distance, LocalizationTableIds.None)]
    [SettingsRange(Min = 100f, Max = 2000f, Step = 50f, RoundToWholeNumbers = true)]
    public float DrawDistance { get; set; } = 1000f;

    /// <summary>
    /// Range 30 to 240 in steps of 10, stored as a float like the other slider values.
    /// </summary>
    [JsonProperty("framerate_cap")]
    [DynamicSetting(SettingsCategoryType.Graphics, LocalizationTableIds.settings__graphics__framerate_cap, LocalizationTableIds.None)]
    [SettingsRange(Min = 30f, Max = 240f, Step = 10f, RoundToWholeNumbers = true)]
    public float FramerateCap { get; set; } = 144f;

    [JsonProperty("vsync")]
    [DynamicSetting(SettingsCategoryType.Graphics, LocalizationTableIds.settings__graphics__vsync, LocalizationTableIds.None)]
    public bool Vsync { get; set; } = true;

    /// <summary>
    /// In the Graphics category, but off by default like the other bools without an initializer.
    /// </summary>
    [JsonProperty("show_framerate_counter")]
    [DynamicSetting(SettingsCategoryType.Graphics, LocalizationTableIds.settings__graphics__show_framerate_counter, LocalizationTableIds.None)]
    public bool ShowFramerateCounter { get; set; }

    // Audio, as linear volumes from 0 to 1

    [JsonProperty("master_volume")]
    [DynamicSetting(SettingsCategoryType.Audio, LocalizationTableIds.settings__sound__master_volume, LocalizationTableIds.None)]
    [SettingsRange(Min = 0f, Max = 1f, Step = 0.05f)]
    public float MasterVolume { get; set; } = 1f;

    // Gamepad

    [JsonProperty("thumbstick_sensitivity")]
    [DynamicSetting(SettingsCategoryType.Gamepad, LocalizationTableIds.settings__gamepad__look_sensitivity, LocalizationTableIds.None)]
    [SettingsRange(Min = 0.1f, Max = 3f, Step = 0.05f)]
    public float ThumbstickSensitivity { get; set; } = 1f;

    // Accessibility

    [JsonProperty("reduced_motion")]
    [DynamicSetting(SettingsCategoryType.Accessibility, LocalizationTableIds.settings__accessibility__reduced_motion, LocalizationTableIds.None)]
    public bool ReducedMotion { get; set; }

    // Not shown as settings

    /// <summary>
    /// The lobby settings last chosen when creating a lobby.
    /// </summary>
    [JsonProperty("preferred_lobby_settings")]
    public LobbySettings PreferredLobbySettings { get; set; } = new();

    /// <summary>
    /// Has JsonProperty but no DynamicSetting, so it is saved yet not shown.
    /// InvokeChangedForAllSettings still raises ValueChanged for it, as it does for
    /// PreferredLobbySettings, Keybinds and PlayerVolumes.
    /// </summary>
    [JsonProperty("debug")]
    public SettingsDebug Debug { get; set; } = new();

    /// <summary>
    /// The bindings of each action the player changed; actions not listed keep the project's
    /// defaults.
    /// </summary>
    [JsonProperty("keybinds")]
    public Dictionary<string, List<SerializedInputEvent>> Keybinds { get; set; } = new();

    /// <summary>
    /// Voice volume of other players, by Steam id, 1 when not set.
    /// </summary>
    [JsonProperty("player_volumes")]
    public Dictionary<ulong, float> PlayerVolumes { get; set; } = new();
}
