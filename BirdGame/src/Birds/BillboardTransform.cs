/*
 * Turns this node each frame according to the mode set through SetMode: along the offset from the
 * camera, along it with only yaw kept, or lying flat and pointed along its movement since the
 * previous frame.
 */
using Godot;

namespace BirdGame.Birds;

public partial class BillboardTransform : Node3D
{
    Vector3 _lastPosition = new();
    BirdBillboardMode _mode;

    public override void _Process(double delta)
    {
        if (_mode == BirdBillboardMode.LookAtCamera || _mode == BirdBillboardMode.LookAtCameraUpright)
        {
            var camera = GetViewport().GetCamera3D();

            if (camera == null)
            {
                return;
            }

            var newLookAt = (GlobalPosition - camera.GlobalPosition);

            // Skips a purely vertical offset, where LookingAt would be degenerate against the
            // default up vector.
            if (newLookAt.X != 0 || newLookAt.Z != 0)
            {
                // LookingAt rebuilds an unscaled basis, so scale is saved and restored.
                var scale = Scale;
                Transform = Transform.LookingAt(newLookAt, null, false);
                Scale = scale;
            }

            if (_mode == BirdBillboardMode.LookAtCameraUpright)
            {
                // Keeps only yaw so the node stays upright.
                var newRotation = Rotation;
                newRotation.X = 0;
                newRotation.Y = Rotation.Y;
                newRotation.Z = 0;
                Rotation = newRotation;
            }
        }

        if (_mode == BirdBillboardMode.FlatDownWithMovementDirection)
        {
            var movementHeading = GlobalPosition - _lastPosition;

            var scale = Scale;

            // A stationary node has no heading and keeps its last orientation.
            if (movementHeading.LengthSquared() > 0)
            {
                var lookAt = movementHeading.Normalized();
                var newTransform = Transform.LookingAt(lookAt, Vector3.Up);
                // A quarter turn about Right lays the node flat.
                var additionalRotation = new Quaternion(Vector3.Right, -1.5707964f);
                newTransform.Basis = new Basis(newTransform.Basis.GetRotationQuaternion() * additionalRotation);
                // Moves 15% toward the target each frame to smooth turns.
                Transform = Transform.InterpolateWith(newTransform, .15f);
            }

            Scale = scale;
        }

        // Stored in every mode, so the heading is always a one-frame displacement.
        _lastPosition = GlobalPosition;
    }

    public void SetMode(BirdBillboardMode billboardMode)
    {
        _mode = billboardMode;
    }
}
