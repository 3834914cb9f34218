/*
 * Marks a property or field with slider settings that default to 0 to 1 in steps of 0.01, without
 * rounding. GetSliderValues copies them into a SliderValues and leaves StartingValue at zero.
 */
using System;

namespace BirdGameData.Serialization;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class SettingsRangeAttribute : Attribute
{
    public float Max { get; set; } = 1.0f;
    public float Min { get; set; } = 0;
    public float Step { get; set; } = 0.01f;
    public bool RoundToWholeNumbers { get; set; } = false;

    public SliderValues GetSliderValues()
    {
        return new SliderValues()
        {
            Max = Max,
            Min = Min,
            Step = Step,
            RoundToWholeNumbers = RoundToWholeNumbers
        };
    }
}
