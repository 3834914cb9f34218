using Newtonsoft.Json;

namespace BirdGameData.Core;

/// <summary>
///     Bird dimensions when it's a specific pose
///     Number T is float or Godot.Vector2
/// </summary>
public record struct BirdDimensionsForPose<T>(T FootOffset, T HeadOffset, T CenterOffset, float SizeMultiplierOffset) where T : new()
{
    /// <summary>
    /// Foot offset in bird-space. Absolute position of where the bird sits from at BirdEnd.Foot
    /// </summary>
    [JsonProperty("foot_offset")]
    public T FootOffset { get; set; } = FootOffset;

    /// <summary>
    /// Head offset in bird-space. Absolute position of where the bird's floating head is at BirdEnd.Head
    /// </summary>
    [JsonProperty("head_offset")]
    public T HeadOffset { get; set; } = HeadOffset;

    /// <summary>
    /// Center offset in bird-space.  Absolute position of where a bird-sized thing would be carried by the bird at BirdEnd.Center
    /// </summary>
    [JsonProperty("center_offset")]
    public T CenterOffset { get; set; } = CenterOffset;

    /// <summary>
    /// How tall is the bird in this pose? Used for attaching to high perch points.
    /// </summary>
    [JsonProperty("size_offset")]
    public float SizeMultiplierOffset { get; set; } = SizeMultiplierOffset;

    /// <summary>
    /// Any BirdEnd other than Head, Foot or Center returns a new T(), which is zero for both float
    /// and Vector2, rather than throwing.
    /// </summary>
    public T GetOffset(BirdEnd birdEnd) => birdEnd switch
    {
        BirdEnd.Head => HeadOffset,
        BirdEnd.Foot => FootOffset,
        BirdEnd.Center => CenterOffset,
        _ => new()
    };
}
