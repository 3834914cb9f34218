using WelteVik.Generated;

namespace BirdGameData.Serialization;

/// <summary>
/// Shows a setting (property) or an action (method without parameters) in the settings screen of
/// its category, labelled with the Name text and explained by the Description text.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
public class DynamicSettingAttribute : Attribute
{
    public DynamicSettingAttribute(SettingsCategoryType category, LocalizationTableIds name, LocalizationTableIds description)
    {
        Category = category;
        Name = name;
        Description = description;
    }

    public SettingsCategoryType Category { get; }
    public LocalizationTableIds Name { get; }
    public LocalizationTableIds Description { get; }

    /// <summary>
    /// For actions: listed above the settings of the category instead of below them.
    /// </summary>
    public bool ShouldDisplayBeforeFields { get; set; }
}
