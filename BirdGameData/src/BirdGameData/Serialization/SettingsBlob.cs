/*
 * Gives the settings screen typed get and set access to any property through its PropertyInfo.
 * Every setter goes through SetValue, so the property is written before OnValueChanged fires with
 * its name.
 */
using System.Reflection;

namespace BirdGameData.Serialization;

/// <summary>
/// A set of settings that the settings screen edits through reflection. Every change made through
/// these setters raises ValueChanged with the property's name.
/// </summary>
public abstract record SettingsBlob
{
    public event Action<string>? ValueChanged;

    public float GetFloat(PropertyInfo property) => Convert.ToSingle(property.GetValue(this));

    public void SetFloat(PropertyInfo property, float value) => SetValue(property, value);

    public bool GetBool(PropertyInfo property) => (bool)property.GetValue(this)!;

    public void SetBool(PropertyInfo property, bool value) => SetValue(property, value);

    public int GetEnumValueAsInt(Type enumType, PropertyInfo property) => Convert.ToInt32(property.GetValue(this));

    /// <summary>
    /// Enum.ToObject turns the raw number into the property's own enum type, so
    /// PropertyInfo.SetValue receives a value of matching type.
    /// </summary>
    public void SetEnumInt(PropertyInfo property, int value) => SetValue(property, Enum.ToObject(property.PropertyType, value));

    public uint GetEnumValueAsUInt(Type enumType, PropertyInfo property) => Convert.ToUInt32(property.GetValue(this));

    public void SetEnumUInt(PropertyInfo property, uint value) => SetValue(property, Enum.ToObject(property.PropertyType, value));

    private void SetValue(PropertyInfo property, object value)
    {
        property.SetValue(this, value);
        OnValueChanged(property.Name);
    }

    /// <summary>
    /// Settings overrides this to also raise LocaleChanged. An override that skips the base call
    /// stops ValueChanged from firing.
    /// </summary>
    protected virtual void OnValueChanged(string settingName)
    {
        ValueChanged?.Invoke(settingName);
    }
}
