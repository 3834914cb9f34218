/*
 * Plain slider settings: the bounds, the step, a rounding flag and the value the slider starts at.
 */
using Godot;

namespace BirdGameData.Serialization;

public struct SliderValues
{
    public float Max { get; set; }
    public float Min { get; set; }
    public float Step { get; set; }
    public bool RoundToWholeNumbers { get; set; }
    
    public float StartingValue { get; set; }
}
