// Replaces the studio framework: the in-game config editor's building blocks (fields of a config and the controls that edit them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Godot;
using Newtonsoft.Json;
using WelteVikCore.Configuration;
using WelteVikGodot.Configuration;
using WelteVikCore.Core;

namespace WelteVikGodot.Core;

/// <summary>
/// One editable member of a config, or of a value inside it. Writing to a member of a struct value
/// writes the changed struct back into its parent field, so edits reach the config.
/// </summary>
public partial class ConfigField
{
    private readonly object? _root;
    private readonly ConfigField? _parentField;
    private readonly FieldOrPropertyInfo _member;

    /// <summary>A member of instance (e.g. a config).</summary>
    public ConfigField(object instance, MemberInfo member)
    {
        _root = instance;
        _member = new FieldOrPropertyInfo(member);
    }

    private ConfigField(ConfigField parentField, MemberInfo member)
    {
        _parentField = parentField;
        _member = new FieldOrPropertyInfo(member);
    }

    /// <summary>The object that holds this member: the config, or the parent field's current value.</summary>
    public object? ParentInstance => _parentField != null ? _parentField.GetValue() : _root;

    public string RealMemberName => _member.MemberInfo.Name;

    /// <summary>The member name split into words: "StatFlySpeed" gives "Stat Fly Speed".</summary>
    public string HumanReadableName
    {
        get
        {
            var name = RealMemberName;
            var text = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]))
                {
                    text.Append(' ');
                }

                text.Append(name[i]);
            }

            return text.ToString();
        }
    }

    public Type AssociatedType => _member.AssociatedType()!;

    public object? GetValue() => _member.GetValue(ParentInstance);

    public void SetValue(object? value)
    {
        var instance = ParentInstance;
        _member.SetValue(instance, value);
        if (_parentField != null && instance != null && instance.GetType().IsValueType)
        {
            // instance is a boxed copy of the parent's struct: store the changed copy.
            _parentField.SetValue(instance);
        }
    }

    /// <summary>The editable members of this field's current value (none when it is null).</summary>
    public IEnumerable<ConfigField> GetSubfields()
    {
        var value = GetValue();
        return value == null
            ? Array.Empty<ConfigField>()
            : EditableMembers(value.GetType()).Select(member => new ConfigField(this, member)).ToList();
    }

    /// <summary>
    /// The [JsonProperty] members of type when it has any; otherwise its public instance fields and
    /// writable properties (e.g. X, Y, Z of a vector).
    /// </summary>
    private static List<MemberInfo> EditableMembers(Type type)
    {
        var members = type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(m => m is FieldInfo { IsInitOnly: false } or PropertyInfo { CanRead: true, CanWrite: true } &&
                        !(m is PropertyInfo p && p.GetIndexParameters().Length > 0))
            .Where(m => !m.Name.Contains('<'))
            .OrderBy(m => m.MetadataToken)
            .ToList();
        var serialized = members.Where(m => m.IsDefined(typeof(JsonPropertyAttribute), true)).ToList();
        if (serialized.Count > 0)
        {
            return serialized;
        }

        return members.Where(m => m is FieldInfo { IsPublic: true } or PropertyInfo { SetMethod.IsPublic: true }).ToList();
    }

    public override string ToString() => $"{HumanReadableName} = {GetValue()}";
}

/// <summary>A control that edits one ConfigField.</summary>
public partial class FieldEditor : Control
{
    protected ConfigField? Field { get; private set; }

    public virtual void Initialize(ConfigField field)
    {
        Field = field;
    }
}

/// <summary>Edits a number field through a SpinBox child named "SpinBox"; whole-number fields step by 1.</summary>
public partial class NumberEditor : FieldEditor
{
    private readonly CachedNode<SpinBox> _spinBox = new("SpinBox");

    public override void Initialize(ConfigField field)
    {
        base.Initialize(field);
        var spinBox = _spinBox.Get(this);
        bool isWhole = field.AssociatedType != typeof(float) && field.AssociatedType != typeof(double) &&
                       field.AssociatedType != typeof(decimal);
        spinBox.AllowGreater = true;
        spinBox.AllowLesser = true;
        spinBox.Step = isWhole ? 1 : 0.001;
        spinBox.Value = Convert.ToDouble(field.GetValue() ?? 0);
        spinBox.ValueChanged += value => field.SetValue(FieldOrPropertyInfo.ConvertTo(value, field.AssociatedType));
    }
}

/// <summary>
/// Shows a resource reference field's path in a LineEdit child named "Path"; submitting a new
/// path stores a new reference of the field's type and calls the change callback.
/// </summary>
public partial class ResourceReferenceLink : Control
{
    private readonly CachedNode<LineEdit> _path = new("Path");

    public void Initialize(ConfigField field, Type referenceType, Action onChanged)
    {
        var lineEdit = _path.Get(this);
        lineEdit.Text = (field.GetValue() as IResourcePathReference)?.Path ?? string.Empty;
        lineEdit.TextSubmitted += path =>
        {
            field.SetValue(Activator.CreateInstance(referenceType, path));
            onChanged();
        };
    }
}
