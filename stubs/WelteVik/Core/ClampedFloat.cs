// Replaces the studio framework: a float that always stays between a minimum and a maximum.
namespace WelteVikCore.Core;

public partial struct ClampedFloat
{
    private float _value;

    public float Min { get; }
    public float Max { get; }

    /// <summary>Starts at the minimum.</summary>
    public ClampedFloat(float min, float max) : this(min, min, max)
    {
    }

    public ClampedFloat(float value, float min, float max)
    {
        Min = min;
        Max = max;
        _value = Clamp(value, min, max);
    }

    public float Value
    {
        get => _value;
        set => _value = Clamp(value, Min, Max);
    }

    private static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

    public static explicit operator float(ClampedFloat clamped) => clamped._value;

    public static ClampedFloat operator +(ClampedFloat clamped, float amount) =>
        new(clamped._value + amount, clamped.Min, clamped.Max);

    public static ClampedFloat operator -(ClampedFloat clamped, float amount) =>
        new(clamped._value - amount, clamped.Min, clamped.Max);

    public static float operator *(float factor, ClampedFloat clamped) => factor * clamped._value;

    public override string ToString() => _value.ToString();
}
