/*
 * Builds a settings panel whose rows come from reflection over a settings object: each member
 * tagged with DynamicSettingAttribute whose category matches the requested one becomes a row.
 * BuildReflectionBasedItems runs three passes over one member list: methods flagged to show before
 * fields, then properties, then the remaining methods. Properties get a slider, toggle, dropdown
 * or label-only row by type, and each control writes back through the settings object's typed
 * setters. Panels with Category None skip this and use their scene content. Two hooks add a
 * microphone tester for Audio and keybind rows for Keybinds, and the scroll position is reset once
 * after IsInitialized is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class SettingsPanel : Control, INavigationOwner
{
    /// <summary>
    /// Set once the first scroll-to-top has been requested, so _Process issues it only once per
    /// panel instance.
    /// </summary>
    private bool _hasScrolledFirstTime;

    private readonly ParentCore _core = new();

    [Export]
    public SettingsCategoryType Category;

    private GameCoreState CoreState => _core.State(this);

    public Control ItemsRoot => _itemsRoot.Get(this);

    private readonly CachedNode<Control> _itemsRoot = new(path: "Stack/ScrollContainer/ItemsRoot");

    private readonly CachedNode<ScrollContainer> _scrollContainer = new(path: "Stack/ScrollContainer");

    /// <summary>
    /// With Category None the panel is treated as static, and focus comes from its scene content
    /// rather than generated rows.
    /// </summary>
    public bool IsDynamic => Category != SettingsCategoryType.None;

    public bool IsInitialized { get; set; }

    public virtual Control? GetDefaultFocusNode()
    {
        // Static panels focus the first Button found among descendants, and dynamic panels return
        // null until their rows exist.
        if (!IsDynamic)
        {
            return this.FindInDescendants<Button>();
        }

        if (!IsInitialized)
        {
            return null;
        }

        // Returns the focus node of the first SettingsMenuItem child, skipping any other children;
        // null if there is none.
        foreach (var child in ItemsRoot.GetChildren())
        {
            if (child is SettingsMenuItem smi)
            {
                return smi.GetDefaultFocusNode();
            }
        }

        return null;
    }

    private readonly CachedPackedScene<SettingsMenuItemKeybind> _keybindItemPrefab =
        new("res://Scenes/UI/SettingsItemKeybind.tscn");

    private readonly CachedPackedScene<SettingsMenuItemMicrophoneTester> _microphoneTesterPrefab =
        new("res://Scenes/UI/SettingsItemMicrophoneTester.tscn");

    /// <summary>
    /// Static so the static builders below can instantiate rows without a panel instance.
    /// </summary>
    private static readonly CachedPackedScene<SettingsMenuItem> _normalItemPrefab =
        new("res://Scenes/UI/SettingsItem.tscn");

    public override void _Process(double delta)
    {
        // Scrolling to the top has to be deferred until the panel has been initialized
        if (IsInitialized && !_hasScrolledFirstTime)
        {
            // SetDeferred applies the write at the end of the frame instead of during this
            // _Process call.
            _scrollContainer.Get(this).SetDeferred(ScrollContainer.PropertyName.ScrollVertical, 0);
            _hasScrolledFirstTime = true;
        }
    }

    private static SettingsMenuItem AddNormalItem(string name, Control root)
    {
        // Each row is appended to root, so rows appear in the order the builders call this.
        var item = _normalItemPrefab.LoadAndInstantiate();
        item.SetLabel(name);
        root.AddChild(item);
        return item;
    }

    private SettingsMenuItemKeybind AddKeybindItem(string actionName)
    {
        var item = _keybindItemPrefab.LoadAndInstantiate();
        // The label is looked up under the "action." prefix, e.g. action "jump" uses key
        // "action.jump".
        item.SetLabel(CoreState.Translated("action." + actionName));
        ItemsRoot.AddChild(item);
        return item;
    }

    public static void BuildReflectionBasedItems(
        Control root,
        SettingsBlob settings,
        SettingsCategoryType category,
        GameCoreState coreState
    )
    {
        PerfClamps.Start("reflection");

        // Get all methods and properties with the DynamicSettingAttribute
        var allMembersWithDynamicSettingsAttribute = GetAllMembersWithDynamicSettingsAttribute(settings);

        foreach (var memberInfo in allMembersWithDynamicSettingsAttribute)
        {
            // First pass: only methods with ShouldDisplayBeforeFields true become buttons, placing
            // them above the property rows.
            HandleMemberIfMethod(root, settings, category, coreState, memberInfo, isBeforeFields: true);
        }

        foreach (var memberInfo in allMembersWithDynamicSettingsAttribute)
        {
            var attributes = memberInfo.GetCustomAttributes().ToList();
            var dynamicAttribute = GetAttribute<DynamicSettingAttribute>(attributes);

            // Skips untagged members and members that belong to another category.
            if (dynamicAttribute == null || dynamicAttribute.Category != category)
            {
                continue;
            }

            var settingName = coreState.TranslatedFromId(dynamicAttribute.Name);
            var settingDescription = coreState.TranslatedFromId(dynamicAttribute.Description);

            // Methods are left to the first and third passes; this pass builds only property rows.
            if (memberInfo is MethodInfo)
            {
                continue;
            }

            if (memberInfo is PropertyInfo propertyInfo)
            {
                HandleReflectionProperty(
                    propertyInfo,
                    settingName,
                    settingDescription,
                    attributes,
                    settings,
                    root,
                    coreState,
                    (type, enumValue) =>
                    {
                        // Enum resolver handed to the property builder: it translates the name
                        // key, and the description stays null when the value has no description
                        // key.
                        var nameAndDescription = EnumDescriptiveNameAttribute.GetNameAndDescriptionKeys(type, enumValue);
                        var descriptionKey = nameAndDescription.Description;
                        string? description = null;

                        if (descriptionKey != null)
                        {
                            description = coreState.Translated(descriptionKey);
                        }

                        return new NameAndOptionalDescription(
                            coreState.Translated(nameAndDescription.Name),
                            description
                        );
                    }
                );
            }
        }

        foreach (var memberInfo in allMembersWithDynamicSettingsAttribute)
        {
            // Third pass: methods with ShouldDisplayBeforeFields false, placed after all property
            // rows.
            HandleMemberIfMethod(root, settings, category, coreState, memberInfo, isBeforeFields: false);
        }

        PerfClamps.End("reflection");
    }

    private static void HandleMemberIfMethod(
        Control root,
        SettingsBlob settings,
        SettingsCategoryType category,
        GameCoreState coreState,
        MemberInfo memberInfo,
        bool isBeforeFields
    )
    {
        // A button is added only when the member is tagged, in the category, a method, and in the
        // requested phase, so each method lands in exactly one of the two method passes.
        var attributes = memberInfo.GetCustomAttributes().ToList();
        var dynamicAttribute = GetAttribute<DynamicSettingAttribute>(attributes);
        if (dynamicAttribute == null)
        {
            return;
        }

        if (dynamicAttribute.Category != category)
        {
            return;
        }

        var settingName = coreState.TranslatedFromId(dynamicAttribute.Name);
        var settingDescription = coreState.TranslatedFromId(dynamicAttribute.Description);

        if (memberInfo is not MethodInfo methodInfo)
        {
            return;
        }

        if (dynamicAttribute.ShouldDisplayBeforeFields != isBeforeFields)
        {
            return;
        }

        HandleReflectedMethod(settingName, settingDescription, methodInfo, settings, root);
    }

    private static List<MemberInfo> GetAllMembersWithDynamicSettingsAttribute(SettingsBlob settings)
    {
        // Scans the runtime type of settings rather than SettingsBlob itself.
        return Reflection.GetAllMembersInTypeWithAttribute<DynamicSettingAttribute>(settings.GetType()).ToList();
    }

    private static void HandleReflectedMethod(
        TranslatedString settingName,
        TranslatedString settingDescription,
        MethodInfo methodInfo,
        SettingsBlob settings,
        Control root
    )
    {
        var item = AddNormalItem(settingName, root);

        // The method is invoked with no arguments on every press; one that declares parameters
        // makes Invoke throw.
        item.InitializeFullButton(() =>
        {
            var emptyParams = Array.Empty<object>();
            methodInfo.Invoke(settings, emptyParams);
        });

        item.AddTooltip(settingDescription);
    }

    private static void HandleReflectionProperty(
        PropertyInfo propertyInfo,
        TranslatedString settingName,
        TranslatedString settingDescription,
        List<Attribute> attributes,
        SettingsBlob settings,
        Control root,
        GameCoreState coreState,
        Func<Type, int, NameAndOptionalDescription> readEnum
    )
    {
        var propertyType = propertyInfo.PropertyType;

        // The type checks are separate ifs, not else-ifs.
        if (propertyType == typeof(float))
        {
            // Look for the SettingsRangeAttribute
            var range = GetAttribute<SettingsRangeAttribute>(attributes) ?? new SettingsRangeAttribute();

            var item = AddNormalItem(settingName, root);

            item.InitializeAsSlider(
                settings.GetFloat(propertyInfo),
                range,
                value => { settings.SetFloat(propertyInfo, value); }
            );

            item.AddTooltip(settingDescription);
        }

        if (propertyType == typeof(bool))
        {
            var item = AddNormalItem(settingName, root);

            // The toggle starts from the current value, and each change is stored immediately
            // through SetBool.
            item.InitializeToggle(settings.GetBool(propertyInfo), value => { settings.SetBool(propertyInfo, value); });

            item.AddTooltip(settingDescription);
        }

        // Only enums with an int underlying type are handled here, because values are read and
        // written as int.
        if (propertyType.IsAssignableTo(typeof(Enum)) && propertyType.GetEnumUnderlyingType() == typeof(int))
        {
            // Handle enum properties
            // Populate this dropdown
            var currentEnumValueAsInt = settings.GetEnumValueAsInt(propertyType, propertyInfo);

            var items = GetDropdownItemsFromEnum(propertyType, value => settings.SetEnumInt(propertyInfo, value), readEnum).ToList();
            // Yields -1 when the stored value matches no declared enum member; that index is
            // passed to the dropdown unchanged.
            var selectedIndex = items.FindIndex(a => a.Id == currentEnumValueAsInt);

            var item = AddNormalItem(settingName, root);

            item.InitializeDropdown(selectedIndex, items);

            item.AddTooltip(settingDescription);
        }

        if (propertyType == typeof(string))
        {
            // A string property gets a labeled row with a tooltip but no editing control.
            var item = AddNormalItem(settingName, root);

            item.AddTooltip(settingDescription);
        }

        if (propertyType == typeof(LocaleEnum))
        {
            // Locale rows use the list position as both Id and Index, so the selection is found by
            // comparing the locale value, not the Id; it defaults to row 0 when nothing matches.
            var locTable = SerializationConstants.GetLocTable();

            List<DropdownItem> items = new();
            var i = 0;
            var selectedDropdownIndex = 0;

            foreach (var loc in locTable.AvailableLocales())
            {
                items.Add(
                    new DropdownItem(
                        loc.ReadOrDefault().LocalizedName,
                        null,
                        Id: i,
                        Index: i,
                        OnSelect: () =>
                        {
                            // Choosing a locale stores it as uint and sends a telemetry event with
                            // the new locale.
                            settings.SetEnumUInt(propertyInfo, (uint)loc);
                            coreState.Telemetry.Send(new TelemetryEventLocaleChanged { Locale = loc });
                        }
                    )
                );

                if ((uint)loc == settings.GetEnumValueAsUInt(propertyType, propertyInfo))
                {
                    selectedDropdownIndex = i;
                }

                i++;
            }

            var item = AddNormalItem(settingName, root);

            item.InitializeDropdown(selectedDropdownIndex, items);

            item.AddTooltip(settingDescription);
        }
    }

    private static IEnumerable<DropdownItem> GetDropdownItemsFromEnum(Type type, Action<int> assign, Func<Type, int, NameAndOptionalDescription> getEnumName)
    {
        // Index counts positions in the order GetValues returns, while Id keeps the numeric value:
        // for {Low = 0, High = 2}, Ids are 0 and 2 and Indexes are 0 and 1.
        var enumValues = Enum.GetValues(type);
        var dropdownIndex = 0;
        foreach (var enumValue in enumValues)
        {
            // Declared inside the loop, so each OnSelect closure captures its own value rather
            // than the last one.
            var enumValueAsInt = Convert.ToInt32(enumValue);

            var nameAndDescription = getEnumName(type, enumValueAsInt);
            var displayName = nameAndDescription.Name;
            var displayDescription = nameAndDescription.Description;

            yield return new DropdownItem(
                displayName,
                displayDescription,
                Id: enumValueAsInt,
                Index: dropdownIndex++,
                OnSelect: () => { assign(enumValueAsInt); }
            );
        }
    }

    /// <summary>
    /// Returns the first attribute of type T in list order, or null when there is none.
    /// </summary>
    private static T? GetAttribute<T>(List<Attribute> attributes) where T : Attribute
    {
        foreach (var attribute in attributes)
        {
            if (attribute is T t)
            {
                return t;
            }
        }

        return null;
    }

    public void DoExtraStuffEarly()
    {
        // Adds the microphone tester only to Audio panels, appended after any rows that ItemsRoot
        // already holds.
        if (Category == SettingsCategoryType.Audio)
        {
            var prefab = _microphoneTesterPrefab.LoadAndInstantiate();
            ItemsRoot.AddChild(prefab);
        }
    }

    public void DoExtraStuffLate()
    {
        if (Category == SettingsCategoryType.Keybinds)
        {
            // Adds one keybind row per gameplay action, labeled through AddKeybindItem and then
            // bound to that action.
            foreach (var action in InputUtilities.GetAllGameplayActions())
            {
                var item = AddKeybindItem(action);
                item.SetupAsAction(action);
            }
        }
    }
}
