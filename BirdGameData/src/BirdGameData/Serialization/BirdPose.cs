using Newtonsoft.Json;

namespace BirdGameData.Serialization;

/// <summary>
/// How a bird appears to one camera: body and head directions, head angle and body tilt in degrees.
/// </summary>
public readonly record struct BirdPose(
    [property: JsonProperty("body")] BirdPoseType BodyDirection,
    [property: JsonProperty("head")] BirdPoseType HeadDirection,
    [property: JsonProperty("head_angle")] float HeadAngleDegrees = 0,
    [property: JsonProperty("body_tilt")] float BodyTiltDegrees = 0)
{
    /// <summary>
    /// 1 for the ideal field-guide view (side-on body, head not turned away), down to 0.25 for a
    /// bird seen from behind with its head turned away. A head turned away halves the body's rating.
    /// </summary>
    public float GetPoseRating()
    {
        var bodyRating = BodyDirection switch
        {
            BirdPoseType.Left or BirdPoseType.Right => 1f,
            BirdPoseType.Towards => 0.75f,
            BirdPoseType.Above => 0.75f,
            _ => 0.5f
        };

        if (HeadDirection == BirdPoseType.Away && BodyDirection != BirdPoseType.Away)
        {
            bodyRating *= 0.5f;
        }

        return bodyRating;
    }
}
