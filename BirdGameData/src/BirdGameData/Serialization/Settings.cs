using System.Reflection;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikGodot.DataContainers;

namespace BirdGameData.Serialization;

/// <summary>
/// The player's settings with their change events, look sensitivities, other players' voice
/// volumes and keybinds. Keybinds are applied to the InputMap; changed actions are saved.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public record Settings : SerializableSettings
{
    private const float MouseRadiansPerPixel = 0.003f;
    private const float ThumbstickRadiansPerFrame = 0.05f;

    public event Action? LocaleChanged;
    public event Action<string>? KeybindChanged;
    public event Action<ulong, float>? PlayerVolumeChanged;

    /// <summary>
    /// ViewportScale on both axes.
    /// </summary>
    public Vector2 ViewportScaleVector() => new(ViewportScale, ViewportScale);

    /// <summary>
    /// Radians turned per pixel of mouse motion; scoping slows it by ScopedSensitivity.
    /// </summary>
    public float CalculateMouseSensitivity(bool isScoped)
    {
        return MouseRadiansPerPixel * MouseSensitivity * (isScoped ? ScopedSensitivity : 1f);
    }

    /// <summary>
    /// Radians turned per frame at full stick; scoping slows it by ScopedSensitivity.
    /// </summary>
    public float CalculateThumbstickLookSensitivity(bool isScoped)
    {
        return ThumbstickRadiansPerFrame * ThumbstickSensitivity * (isScoped ? ScopedSensitivity : 1f);
    }

    public float GetPlayerVolume(ulong steamId) => PlayerVolumes.GetValueOrDefault(steamId, 1f);

    public void SetPlayerVolume(ulong steamId, float volume)
    {
        PlayerVolumes[steamId] = volume;
        PlayerVolumeChanged?.Invoke(steamId, volume);
    }

    public void InvokeLocaleChanged()
    {
        LocaleChanged?.Invoke();
    }

    /// <summary>
    /// Raises ValueChanged for every saved setting, then LocaleChanged, so listeners apply them all.
    /// </summary>
    public void InvokeChangedForAllSettings()
    {
        foreach (var property in typeof(SerializableSettings).GetProperties())
        {
            if (property.GetCustomAttribute<JsonPropertyAttribute>() != null)
            {
                base.OnValueChanged(property.Name);
            }
        }

        InvokeLocaleChanged();
    }

    protected override void OnValueChanged(string settingName)
    {
        base.OnValueChanged(settingName);
        if (settingName == nameof(Locale))
        {
            InvokeLocaleChanged();
        }
    }

    // Keybinds

    /// <summary>
    /// The bindings of an action: the saved ones if the player changed it, else the current InputMap
    /// ones.
    /// </summary>
    public IEnumerable<SerializedInputEvent> GetKeybindsForAction(string actionName)
    {
        if (Keybinds.TryGetValue(actionName, out var saved))
        {
            return saved;
        }

        return CurrentInputMapEvents(actionName);
    }

    /// <summary>
    /// Binds another input to the action, or with replaceExisting makes it the action's only input.
    /// An input already bound to the action is not added twice.
    /// </summary>
    public void AddKeybind(string actionName, SerializedInputEvent inputEvent, bool replaceExisting)
    {
        var list = GetOrStartSavedList(actionName);
        if (replaceExisting)
        {
            list.Clear();
        }

        if (!list.Contains(inputEvent))
        {
            list.Add(inputEvent);
        }

        ApplyKeybind(actionName);
        KeybindChanged?.Invoke(actionName);
    }

    public void RemoveSpecificKeybind(string actionName, InputEvent inputEvent)
    {
        var serialized = SerializedInputEvent.FromInputEventNullable(inputEvent);
        var list = GetOrStartSavedList(actionName);
        if (serialized != null)
        {
            list.Remove(serialized.Value);
        }

        ApplyKeybind(actionName);
        KeybindChanged?.Invoke(actionName);
    }

    /// <summary>
    /// Forgets every changed binding and restores the project's default InputMap.
    /// </summary>
    [DynamicSetting(SettingsCategoryType.Keybinds, LocalizationTableIds.settings__keybinds__reset_to_default,
        LocalizationTableIds.settings__keybinds__reset_to_default__description, ShouldDisplayBeforeFields = true)]
    public void ResetKeybindsToDefault()
    {
        var changedActions = Keybinds.Keys.ToList();
        Keybinds.Clear();
        InputMap.LoadFromProjectSettings();
        foreach (var actionName in changedActions)
        {
            KeybindChanged?.Invoke(actionName);
        }
    }

    /// <summary>
    /// Puts the saved bindings into the InputMap; called after loading.
    /// </summary>
    public void ApplyAllKeybinds()
    {
        foreach (var actionName in Keybinds.Keys)
        {
            ApplyKeybind(actionName);
        }
    }

    private void ApplyKeybind(string actionName)
    {
        if (!InputMap.HasAction(actionName) || !Keybinds.TryGetValue(actionName, out var saved))
        {
            return;
        }

        InputMap.ActionEraseEvents(actionName);
        foreach (var inputEvent in saved)
        {
            InputMap.ActionAddEvent(actionName, inputEvent.ToInputEvent());
        }
    }

    /// <summary>
    /// The first change to an action starts its saved list from its current bindings.
    /// </summary>
    private List<SerializedInputEvent> GetOrStartSavedList(string actionName)
    {
        if (!Keybinds.TryGetValue(actionName, out var saved))
        {
            saved = CurrentInputMapEvents(actionName).ToList();
            Keybinds[actionName] = saved;
        }

        return saved;
    }

    private static IEnumerable<SerializedInputEvent> CurrentInputMapEvents(string actionName)
    {
        if (!InputMap.HasAction(actionName))
        {
            return [];
        }

        return InputMap.ActionGetEvents(actionName)
            .Select(SerializedInputEvent.FromInputEventNullable)
            .OfType<SerializedInputEvent>()
            .ToList();
    }
}
