using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// Where the game keeps its files under user://, the guidebook poses, the text tables and other
/// shared values.
/// </summary>
public static class SerializationConstants
{
    public const string SaveFileName = "save.json";
    public const string SettingsFileName = "settings.json";
    public const string LastSessionFileName = "last_session.json";

    private static Texture2D? _missingTexture;
    private static LocalizationRootTable? _emptyLocTable;
    private static LocalizationIdTable? _emptyIdTable;

    public static string UserPath(string relativePath = "") => ProjectSettings.GlobalizePath("user://" + relativePath);

    /// <summary>
    /// The user data folder: save, settings, logs and telemetry files.
    /// </summary>
    public static RealFileSystem AppDataFiles => OpenFolder("");

    /// <summary>
    /// Telemetry rows that could not be sent yet, one JSON file each.
    /// </summary>
    public static RealFileSystem UnsentTelemetryDirectory => OpenFolder("Telemetry/Unsent");

    /// <summary>
    /// The folder of photo files, one "name.json" per photo.
    /// </summary>
    public static string PhotoPathRoot
    {
        get
        {
            var path = UserPath("Photos");
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static string PhotoPath(string photoName) => Path.Combine(PhotoPathRoot, photoName + ".json");

    /// <summary>
    /// The file the game reads DLC bypass codes from, one per line (see the game's DlcBypass). The
    /// game only reads it; nothing here creates it.
    /// </summary>
    public static string DlcBypassTxt => UserPath("dlc_bypass.txt");

    /// <summary>
    /// The guidebook slots of each species, in display order.
    /// </summary>
    public static IEnumerable<GuidebookPose> GuidebookPoses()
    {
        yield return GuidebookPose.PerchedSideView;
        yield return GuidebookPose.PerchFrontView;
        yield return GuidebookPose.PerchBehindView;
        yield return GuidebookPose.InFlight;
    }

    public static TranslatedString GetPoseName(GuidebookPose pose, LocaleEnum locale)
    {
        var slug = pose switch
        {
            GuidebookPose.PerchedSideView => "guidebook.pose.side",
            GuidebookPose.PerchFrontView => "guidebook.pose.front",
            GuidebookPose.PerchBehindView => "guidebook.pose.back",
            GuidebookPose.InFlight => "guidebook.pose.flying",
            _ => "guidebook.pose.unknown"
        };
        return Translated(slug, locale);
    }

    /// <summary>
    /// A small magenta texture shown wherever an image is missing.
    /// </summary>
    public static Texture2D MissingTexture
    {
        get
        {
            if (_missingTexture is null)
            {
                var image = Image.CreateEmpty(8, 8, false, Image.Format.Rgb8);
                image.Fill(Colors.Magenta);
                _missingTexture = ImageTexture.CreateFromImage(image);
            }

            return _missingTexture;
        }
    }

    /// <summary>
    /// The loaded text table, or an empty one (every text then shows its slug).
    /// </summary>
    public static LocalizationRootTable GetLocTable()
    {
        return LocalizationRootTableEnum.LocalizationTable.Read() ?? (_emptyLocTable ??= new LocalizationRootTable());
    }

    public static LocalizationIdTable GetIdTable()
    {
        return LocalizationIdTableEnum.IdTable.Read() ?? (_emptyIdTable ??= new LocalizationIdTable());
    }

    public static TranslatedString Translated(string slug, LocaleEnum locale, params object[] templateArguments)
    {
        return new LocalizedStringReference(slug).Translated(locale, templateArguments);
    }

    public static void OpenSaveData() => OpenSaveDataPath(string.Empty);

    /// <summary>
    /// Shows a folder under user:// in the system's file manager, creating it first.
    /// </summary>
    public static void OpenSaveDataPath(string relativePath)
    {
        var path = UserPath(relativePath);
        Directory.CreateDirectory(path);
        OS.ShellOpen(path);
    }

    private static RealFileSystem OpenFolder(string relativePath)
    {
        var path = UserPath(relativePath);
        Directory.CreateDirectory(path);
        return new RealFileSystem(path);
    }
}
