/*
 * Flies a bird in a straight line from where it is to a target position, then switches to a
 * followup action. OnStart detaches the bird and builds a two-point curve. It queues a tween that
 * first calls beforeStart and then moves along the curve at the bird's fly speed. Update steps
 * that tween and changes action once it is done.
 */
using System;
using Godot;
using ExTween;
using ExTween.Tweens;

namespace BirdGame.Birds;

public class BirdActionDive : BirdAction
{
    private readonly BirdAction _followupAction;
    private readonly Action _beforeStart;
    private readonly Vector3 _targetPosition;
    private readonly SequenceTween _tween = new();

    public BirdActionDive(Bird bird, Action beforeStart, Vector3 targetGlobalPosition, BirdAction followupAction) : base(bird)
    {
        _beforeStart = beforeStart;
        _targetPosition = targetGlobalPosition;
        _followupAction = followupAction;
    }

    public override void OnStart()
    {
        Bird.DetachFromAttachPointIfApplicable();
        var delta = _targetPosition - Bird.GlobalPosition;
        var isAlreadyAtTarget = delta.LengthSquared() == 0;
        // If the bird is already at the target, or the curve bakes to zero length, no tween is
        // added and beforeStart is not called.
        if (isAlreadyAtTarget)
        {
            return;
        }
        var curve = new Curve3D();
        curve.AddPoint(Bird.GlobalPosition);
        curve.AddPoint(_targetPosition);
        var length = curve.GetBakedLength();
        if (length == 0f)
        {
            return;
        }

        // Progress is a distance along the baked curve rather than a 0..1 fraction, because
        // SampleBaked takes a distance offset. The setter moves the bird on every tween step.
        var capturedProgress = 0f;
        var tweenableProgress = new TweenableFloat(
            () => capturedProgress,
            value =>
            {
                capturedProgress = value;
                Bird.GlobalPosition = curve.SampleBaked(value);
            });

        _tween.Clear();
        // Duration is distance divided by speed, so a 12-unit dive at fly speed 4 takes 3 seconds.
        var duration = length * 1f / Bird.Resource.StatFlySpeed;
        _tween.Add(new CallbackTween(_beforeStart))
            .Add(tweenableProgress.TweenTo(length, duration, Ease.Linear));
    }

    public override void OnReplace()
    {
        // Snapping to the target means an interrupted dive still leaves the bird at its
        // destination.
        Bird.GlobalPosition = _targetPosition;
    }

    public override void Update(float dt)
    {
        _tween.UpdateAndClearIfDone(dt);

        if (_tween.IsDone())
        {
            Bird.CurrentAction = _followupAction;
        }
    }

    public override bool IsFlying()
    {
        return true;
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
