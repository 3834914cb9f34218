/*
 * Moves a bird onto a hangout attach point, then attaches it and hands control to the followup
 * action. Each update pulls the bird 90% of the remaining way until it is within 0.25 units. While
 * this runs, the bird reports that it is not flying, not facing its movement, and unable to think.
 */
using Godot;

namespace BirdGame.Birds;

public class BirdActionAttach : BirdAction
{
    private readonly AttachPointHangout _attachPoint;
    private readonly BirdAction _followupAction;

    public BirdActionAttach(Bird bird, AttachPointHangout attachPoint, BirdAction followupAction) : base(bird)
    {
        _attachPoint = attachPoint;
        _followupAction = followupAction;
    }

    public override void OnStart()
    {
    }

    public override void OnReplace()
    {
    }

    public override void Update(float dt)
    {
        if (_attachPoint.WorldPosition.DistanceTo(Bird.GlobalPosition) > 0.25f)
        {
            // The step ignores dt. Each call closes 90% of the gap, so a 10-unit gap drops to 1
            // and then to 0.1 over two updates.
            Bird.GlobalPosition = Bird.GlobalPosition.Lerp(_attachPoint.WorldPosition, 0.9f);
            return;
        }

        Bird.AttachTo(_attachPoint);
        Bird.CurrentAction = _followupAction;
    }

    public override bool IsFlying()
    {
        return false;
    }

    public override bool ShouldFaceMovementDirection()
    {
        return false;
    }

    public override bool IsAbleToThink()
    {
        return false;
    }
}
