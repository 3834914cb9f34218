/*
 * Runs the given callback once in OnStart and does nothing while updating. It reports grounded and
 * unable to think, and it overrides CanRunWhileMigrating to return true, so it may run during
 * migration.
 */
using System;

namespace BirdGame.Birds;

public class BirdActionRunCallback : BirdAction
{
    private readonly Action _callback;

    public BirdActionRunCallback(Bird bird, Action callback) : base(bird)
    {
        _callback = callback;
    }

    public override void OnStart()
    {
        _callback();
    }

    public override void OnReplace()
    {
    }

    public override void Update(float dt)
    {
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

    public override bool CanRunWhileMigrating()
    {
        return true;
    }
}
