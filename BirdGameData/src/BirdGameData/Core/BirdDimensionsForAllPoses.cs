/*
 * Holds a bird's dimension data for five poses and turns an animation state, body direction and
 * bird end into a 2D offset. The perched front/back and soaring poses store a single float that is
 * used only as the Y offset. The other poses store full Vector2 offsets. GetOffset runs its pose
 * checks in order, so later matches overwrite earlier ones, and then mirrors X for left-facing
 * poses. GetSizeMultiplierOffset is nonzero only while soaring.
 */
using BirdGameData.Serialization;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikGodot.Configuration;

namespace BirdGameData.Core;

[CustomEditor("res://Scenes/ConfigEditor/BirdDimensionsEditor.tscn")]
public record struct BirdDimensionsForAllPoses(
    BirdDimensionsForPose<float> PerchedFrontBack,
    BirdDimensionsForPose<Vector2> PerchedSide,
    BirdDimensionsForPose<Vector2> FlyingSide,
    BirdDimensionsForPose<Vector2> Sideways,
    BirdDimensionsForPose<float> Soaring
)
{
    [JsonProperty("perched_front_back")]
    public BirdDimensionsForPose<float> PerchedFrontBack { get; set; } = PerchedFrontBack;
    
    [JsonProperty("perched_side")]
    public BirdDimensionsForPose<Vector2> PerchedSide { get; set; } = PerchedSide;
    
    [JsonProperty("flying_side")]
    public BirdDimensionsForPose<Vector2> FlyingSide { get; set; } = FlyingSide;
    
    [JsonProperty("sideways")]
    public BirdDimensionsForPose<Vector2> Sideways { get; set; } = Sideways;
    
    [JsonProperty("soaring")]
    public BirdDimensionsForPose<float> Soaring { get; set; } = Soaring;

    public Vector2 GetOffset(BirdEnd birdEnd, BirdPoseType bodyDirection, BirdAnimation animationState)
    {
        // Starts at zero, so combinations that match no branch return (0,0). Idle facing Towards
        // or Away sets only Y, so X stays 0.
        var defaultOffset = Vector2.Zero;
        if (animationState == BirdAnimation.Idle &&
            bodyDirection is BirdPoseType.Left or BirdPoseType.Right)
        {
            defaultOffset = PerchedSide.GetOffset(birdEnd);
        }
        if (animationState == BirdAnimation.Idle &&
            bodyDirection is BirdPoseType.Towards or BirdPoseType.Away)
        {
            defaultOffset.Y = PerchedFrontBack.GetOffset(birdEnd);
        }

        if (animationState == BirdAnimation.Sideways
            && bodyDirection is BirdPoseType.Left or BirdPoseType.Right)
        {
            defaultOffset = Sideways.GetOffset(birdEnd);
        }
        
        // Flying uses the FlyingSide offset for every body direction, including Towards and Away.
        if (animationState == BirdAnimation.Fly)
        {
            defaultOffset = FlyingSide.GetOffset(birdEnd);
        }
        
        // Left mirrors X, except for Center. Side offset (3,-2) becomes (-3,-2).
        if (bodyDirection == BirdPoseType.Left && birdEnd is not BirdEnd.Center)
        {
            defaultOffset.X = -defaultOffset.X;
        }
        
        // For Soar, no earlier branch matches, so X stays 0 and the result is (0, Soaring offset).
        if (animationState == BirdAnimation.Soar)
        {
            defaultOffset.Y = Soaring.GetOffset(birdEnd);
        }
        
        return defaultOffset;
    }

    public float GetSizeMultiplierOffset(BirdAnimation animationState)
    {
        if (animationState == BirdAnimation.Soar)
        {
            return Soaring.SizeMultiplierOffset;
        }

        return 0;
    }
}
