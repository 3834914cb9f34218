/*
 * Turns a bird's facing angles into a BirdPose as seen from a given camera. CalculatePose projects
 * camera and bird onto the XZ plane and, for the Sideways state, first turns the body side-on to
 * the camera. It then classifies the body direction and the head direction separately through
 * GetPoseFromDirection. FromRandom draws a new set of angles from a noise-based generator.
 */
using Godot;
using WelteVikCore.Core;

namespace BirdGameData.Serialization;

/// <summary>
/// BodyDirection is in radians, and HeadRelativeDirection is added to it. HeadTiltDegrees is in the same
/// units as the 45 added for sideways poses.
/// </summary>
public readonly record struct BirdDirection(
    float BodyDirection /*radians*/,
    float HeadRelativeDirection,
    float HeadTiltDegrees)
{
    public BirdPose CalculatePose(Camera3D camera3d, Vector3 myPosition3d, 
        SpecialPoseState specialPoseState, float bodyTilt, bool shouldFaceMovementDirection)
    {
        var tilt = HeadTiltDegrees;

        var bHeadRel = HeadRelativeDirection;

        var clientPos2d = new Vector2(camera3d.GlobalPosition.X, camera3d.GlobalPosition.Z);
        var birdPos2d = new Vector2(myPosition3d.X, myPosition3d.Z);
        // If the bird sits straight above or below the camera, Godot normalizes the zero vector to
        // zero, every dot product is 0, and both poses come out Left.
        var clientToBird = (birdPos2d - clientPos2d).Normalized();
        var tiltOffset = 0f;

        var bBodyDir = BodyDirection;

        if (specialPoseState == SpecialPoseState.Sideways)
        {
            var right = camera3d.GlobalBasis.X;
            var clientRight2d = new Vector2(right.X, right.Z).Normalized();

            var birdLeft = Vector2.FromAngle(bBodyDir);

            // Picks which way along the camera's horizontal axis the body is turned. Head tilt
            // gains 45, and the body tilt is offset by -45 or +45 to match the chosen side.
            var birdRightIsRight = clientRight2d.Dot(birdLeft) > 0;
            tilt += 45;

            if (birdRightIsRight)
            {
                tiltOffset = -45f;
                // were shearing the head to the left, so lets turn us to the right
                bBodyDir = clientRight2d.Angle();
            }
            else
            {
                tiltOffset = 45f;
                // were shearing the head to the right, so lets turn to the left
                bBodyDir = (-clientRight2d).Angle();
            }
        }

        if (shouldFaceMovementDirection)
            bHeadRel = 0;

        var a = GetPoseFromDirection(bBodyDir, clientToBird, specialPoseState == SpecialPoseState.LeftAndRightOnly);
        // The head keeps the left-or-right restriction only when the bird also faces its movement
        // direction.
        var b = GetPoseFromDirection(bBodyDir + bHeadRel, clientToBird,
            specialPoseState == SpecialPoseState.LeftAndRightOnly && shouldFaceMovementDirection);

        return new BirdPose(a, b, tilt, bodyTilt + tiltOffset);
    }

    private static BirdPoseType GetPoseFromDirection(float direction, Vector2 normalizedDisplacement,
        bool isLeftAndRight)
    {
        var forward = Vector2.FromAngle(direction);
        var forwardDot = normalizedDisplacement.Dot(forward);
        BirdPoseType finalPose;
        if (forwardDot > 0) finalPose = BirdPoseType.Towards;
        else finalPose = BirdPoseType.Away;

        // A dot under 0.75 means the facing is more than about 41 degrees off the camera-to-bird
        // line, so a side view wins. For example, direction 0 with displacement (0, 1) gives
        // forwardDot 0 and leftDot 1, which yields Right.
        if (Mathf.Abs(forwardDot) < .75 || isLeftAndRight)
        {
            var left = Vector2.FromAngle(direction + Mathf.Pi / 2);
            var leftDot = normalizedDisplacement.Dot(left);
            if (leftDot > 0) finalPose = BirdPoseType.Right;
            else finalPose = BirdPoseType.Left;
        }

        return finalPose;
    }

    public static BirdDirection FromRandom(NoiseBasedRng noiseBasedRng)
    {
        var b = noiseBasedRng.NextRadian();
        // The head offset is a quarter of a second random angle draw, and the tilt is drawn
        // between -30 and 30.
        var a = noiseBasedRng.NextRadian() / 4;
        var tilt = noiseBasedRng.NextFloat(-30, 30);
        return new BirdDirection(b, a, tilt);
    }
}
