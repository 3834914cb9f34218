/*
 * Moves a bird through the air along a curve to a target position, then hands control to a
 * follow-up action by assigning Bird.CurrentAction. SetupPath builds the whole flight as one tween
 * sequence: an optional crouch when starting from idle, a switch to flying, and then progress
 * along a baked Curve3D. The target is normally fixed. If SetDynamicTargetPosition supplies a
 * getter, Update rebuilds the path from the bird's current position whenever the target drifts
 * more than 1 unit from the pinned position.
 */
using System;
using Godot;
using ExTween;
using ExTween.Tweens;
using BirdGame.BirdAi;
using BirdGame.Birds;
using WelteVikGodot.Extensions;

namespace BirdGame.Birds;

public class BirdActionJump : BirdAction
{
    private readonly BirdAction _followupAction;
    private readonly bool _isMigrating;

    private Func<Vector3>? _getDynamicTargetPosition;
    private bool _isFlying;
    private Vector3 _pinnedTargetPosition;
    private readonly SequenceTween _tween = new();

    public BirdActionJump(Bird bird, Vector3 pinnedTargetGlobalPosition, bool isMigrating, BirdAction followupAction) :
        base(bird)
    {
        _pinnedTargetPosition = pinnedTargetGlobalPosition;
        _isMigrating = isMigrating;
        _followupAction = followupAction;
    }

    public override void OnStart()
    {
        if (_isMigrating)
        {
            Bird.IsMigrating = true;
        }
        
        Bird.DetachFromAttachPointIfApplicable();
        SetupPath(true);
    }

    /// <summary>
    /// Rebuilds the path from scratch. It re-pins the target and returns with an empty tween if the
    /// bird is already at the target or the curve has no length.
    /// </summary>
    private void SetupPath(bool isFirstTime)
    {
        _tween.Clear();
        _pinnedTargetPosition = CurrentTargetPosition();
        if ((_pinnedTargetPosition - Bird.GlobalPosition).LengthSquared() == 0)
        {
            return;
        }

        var curve = new Curve3D();
        var approximateCurveLength = (_pinnedTargetPosition - Bird.GlobalPosition).Length();
        Vector3? startTangent;
        // The start tangent points straight up, giving the arc. A first jump longer than 20 units
        // gets a tall arc (40 units gives a tangent of 20). Shorter or rebuilt paths get a flat
        // one (10 units gives 1.25).
        if (approximateCurveLength > 20 && isFirstTime)
        {
            startTangent = Vector3.Up * approximateCurveLength / 2f;
        }
        else
        {
            startTangent = Vector3.Up * approximateCurveLength / 8f;
        }

        curve.AddPoint(Bird.GlobalPosition, null, startTangent);
        curve.AddPoint(_pinnedTargetPosition);
        var curveLength = curve.GetBakedLength();
        if (curveLength == 0)
        {
            return;
        }
        
        var capturedProgress = 0f;
        // The tweened value is a distance along the baked curve, and each step samples the curve
        // at that distance. Progress is local to this call, so a rebuilt path starts again from 0
        // on its new curve, which begins at the bird's current position.
        var tweenable = new TweenableFloat(() => capturedProgress, value =>
            {
                capturedProgress = value;
                Bird.GlobalPosition = curve.SampleBaked(value);
            }
        );
        var flightDuration = curveLength * 1 / Bird.Resource.StatFlySpeed;

        var pauseTime = Bird.Resource.StatFlySpeed / 10;
        
        // The crouch only plays when the bird starts from idle. It squashes the bird to 0.85 of
        // its height, waits briefly and snaps back to 1, with timing scaled from the fly speed.
        if (Bird.Visuals.AnimationState == BirdGameData.Core.BirdAnimation.Idle)
        {
            _tween.Add(new CallbackTween(() =>
                {
                    BirdActionGroundHop.FaceTowardsOffset(Bird.Visuals,
                        (Bird.GlobalPosition - _pinnedTargetPosition).ToGroundPlaneVector(), 0);
                }))
                .Add(Bird.Visuals.WholeBirdVerticalScale.TweenTo(0.85f, pauseTime * 0.75f, Ease.QuadSlowFast))
                .Add(new WaitSecondsTween(pauseTime * 0.2f))
                .Add(Bird.Visuals.WholeBirdVerticalScale.CallbackSetTo(1f));
        }

        _tween.Add(new CallbackTween(() =>
        {
            _isFlying = true;
            Bird.Visuals.AnimateFly();
        }));


        // A first flight eases in over the first quarter of the distance, flies linearly through
        // the middle half, and eases out over the last quarter. For example, a length of 40 at a
        // speed of 10 takes 4 seconds in total: 1 second to reach 10, 2 seconds to reach 30, and 1
        // second to reach 40. A rebuilt path uses a single ease-out instead.
        if (isFirstTime)
        {
            _tween.Add(tweenable.TweenTo(curveLength * 1f / 4f, flightDuration / 4f, Ease.QuadSlowFast))
                .Add(tweenable.TweenTo(curveLength * 3f / 4f, flightDuration / 2f, Ease.Linear))
                .Add(tweenable.TweenTo(curveLength, flightDuration / 4f, Ease.QuadFastSlow));
        }
        else
        {
            _tween.Add(tweenable.TweenTo(curveLength, flightDuration, Ease.QuadFastSlow));
        }
    }

    public override void OnReplace()
    {
        // Snaps the bird to the pinned target, so whatever replaces this action starts where the
        // flight would have ended.
        Bird.GlobalPosition = _pinnedTargetPosition;
    }

    public override void Update(float dt)
    {
        if (ShouldInterrupt())
        {
            SetupPath(false);
        }

        _tween.UpdateAndClearIfDone(dt);

        if (_tween.IsDone())
        {
            // Hands off to the follow-up action once the sequence is done. An empty sequence left
            // by SetupPath's early returns also reaches this point.
            Bird.CurrentAction = _followupAction;
        }
    }

    private bool ShouldInterrupt()
    {
        return CurrentTargetPosition().DistanceTo(_pinnedTargetPosition) > 1;
    }

    private Vector3 CurrentTargetPosition()
    {
        if (_getDynamicTargetPosition == null)
        {
            return _pinnedTargetPosition;
        }

        return _getDynamicTargetPosition();
    }

    public override bool IsFlying()
    {
        return _isFlying;
    }

    public override bool ShouldFaceMovementDirection()
    {
        return _isFlying;
    }

    public override bool IsAbleToThink()
    {
        return false;
    }

    /// <summary>
    /// After this is set, every Update polls the getter through ShouldInterrupt, and the pinned
    /// position only changes when SetupPath runs again.
    /// </summary>
    public void SetDynamicTargetPosition(Func<Vector3> getTargetPosition)
    {
        _getDynamicTargetPosition = getTargetPosition;
    }
}
