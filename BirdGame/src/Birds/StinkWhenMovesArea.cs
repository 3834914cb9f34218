/*
 * Each physics frame, stinks every hangout in the area by how far the area moved since the last
 * frame.
 */
using Godot;

namespace BirdGame.Birds;

public partial class StinkWhenMovesArea : StinkArea
{
    private Vector3 _apparentVelocity;

    Vector3? _previousPosition;
    public override void _PhysicsProcess(double delta)
    {
        // On the first frame there is no previous position, so speed stays zero.
        if (_previousPosition.HasValue)
            _apparentVelocity = GlobalPosition - _previousPosition.Value;
        float speed = _apparentVelocity.Length();
        foreach (Hangout hangout in HangoutsInArea())
        {
            hangout.ApplyStink(speed);
        }

        _previousPosition = GlobalPosition;
    }
}
