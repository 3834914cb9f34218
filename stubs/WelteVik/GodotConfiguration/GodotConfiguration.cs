// Replaces the studio framework: Godot-side config types (serialized colours and vectors, custom editors, resource reference editors).
using System;
using Godot;
using Newtonsoft.Json;
using WelteVikGodot.Core;

namespace WelteVikGodot.Configuration;

/// <summary>Names the editor scene that the config editor uses for a type instead of its default field editors.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public partial class CustomEditorAttribute : Attribute
{
    public string ScenePath { get; }

    public CustomEditorAttribute(string scenePath)
    {
        ScenePath = scenePath;
    }
}

/// <summary>An opaque colour in JSON as {"r": 1, "g": 0.5, "b": 0}, channels from 0 to 1.</summary>
public partial record struct SerializedColorRgb
{
    [JsonProperty("r")] public float R { get; set; }
    [JsonProperty("g")] public float G { get; set; }
    [JsonProperty("b")] public float B { get; set; }

    public SerializedColorRgb(float r, float g, float b)
    {
        R = r;
        G = g;
        B = b;
    }

    public Color ToColor() => new(R, G, B, 1f);

    /// <summary>Drops the alpha.</summary>
    public static SerializedColorRgb FromColor(Color color) => new(color.R, color.G, color.B);
}

/// <summary>A colour with alpha in JSON as {"r": 1, "g": 1, "b": 1, "a": 1}, channels from 0 to 1.</summary>
public partial record struct SerializedColorRgba
{
    [JsonProperty("r")] public float R { get; set; }
    [JsonProperty("g")] public float G { get; set; }
    [JsonProperty("b")] public float B { get; set; }
    [JsonProperty("a")] public float A { get; set; }

    public SerializedColorRgba(float r, float g, float b, float a)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    public static SerializedColorRgba White => new(1f, 1f, 1f, 1f);

    public Color ToColor() => new(R, G, B, A);
}

/// <summary>A vector in JSON as {"x": 0, "y": 1, "z": 0}.</summary>
public partial record struct SerializedVector3
{
    [JsonProperty("x")] public float X { get; set; }
    [JsonProperty("y")] public float Y { get; set; }
    [JsonProperty("z")] public float Z { get; set; }

    public SerializedVector3(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public Vector3 ToVector3() => new(X, Y, Z);

    public static SerializedVector3 FromVector3(Vector3 vector) => new(vector.X, vector.Y, vector.Z);
}

/// <summary>The base of editors for a ResourceReference&lt;T&gt; field: Refresh runs after Initialize to show the current value.</summary>
public abstract partial class ResourceReferenceEditor<T> : FieldEditor where T : Resource
{
    public override void Initialize(ConfigField field)
    {
        base.Initialize(field);
        Refresh();
    }

    /// <summary>The field's current reference, or null before Initialize or when it holds none.</summary>
    protected ResourceReference<T>? GetCurrentValue() => Field?.GetValue() as ResourceReference<T>;

    /// <summary>Shows the current value.</summary>
    protected abstract void Refresh();
}
