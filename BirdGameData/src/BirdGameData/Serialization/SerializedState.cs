using Newtonsoft.Json;
using WelteVikGodot.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// The settings and the save file, loaded from user:// when this is built and written back on
/// request. The SaveFile and Settings objects are never replaced, so references to them stay valid.
/// </summary>
public class SerializedState
{
    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        Formatting = Formatting.Indented,
        ObjectCreationHandling = ObjectCreationHandling.Auto
    };

    public SerializedState()
    {
        Settings = Load<Settings>(SerializationConstants.SettingsFileName) ?? new Settings();
        Settings.ApplyAllKeybinds();

        var saveFile = Load<SaveFile>(SerializationConstants.SaveFileName);
        if (saveFile is null)
        {
            saveFile = new SaveFile();
            SaveFile.SetupDefault(saveFile);
        }

        SaveFile = saveFile;
        if (!SaveFile.Inventory.HasBeenInitialized)
        {
            SaveFile.Inventory.OnFirstLoad();
            SaveFile.Inventory.HasBeenInitialized = true;
            SaveFileDirty = true;
        }
    }

    public SaveFile SaveFile { get; }
    public Settings Settings { get; }

    /// <summary>
    /// Set when the save file changed and should be written; SaveSaveFileIfDirty writes it.
    /// </summary>
    public bool SaveFileDirty { get; set; }

    public event Action? SaveFileSaved;
    public event Action? SettingsSaved;

    public void SaveSaveFile()
    {
        Write(SerializationConstants.SaveFileName, SaveFile);
        SaveFileDirty = false;
        SaveFileSaved?.Invoke();
    }

    public void SaveSettings()
    {
        Write(SerializationConstants.SettingsFileName, Settings);
        SettingsSaved?.Invoke();
    }

    /// <summary>
    /// Writes the save file if something marked it dirty; meant to be called once a frame.
    /// </summary>
    public void SaveSaveFileIfDirty()
    {
        if (SaveFileDirty)
        {
            SaveSaveFile();
        }
    }

    /// <summary>
    /// Null when the file does not exist.
    /// </summary>
    private static T? Load<T>(string fileName) where T : class
    {
        var path = SerializationConstants.UserPath(fileName);
        return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), JsonSettings) : null;
    }

    private static void Write(string fileName, object value)
    {
        var path = SerializationConstants.UserPath(fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonConvert.SerializeObject(value, JsonSettings));
        LocalClient.Print("Saved " + path);
    }
}
