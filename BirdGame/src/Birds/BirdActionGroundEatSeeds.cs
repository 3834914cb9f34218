/*
 * Runs a bird's ground behaviour at a hangout as an endless chain of randomly chosen episodes.
 * Each time the current sequence finishes, ReplenishTween rolls one number and appends one
 * episode. About 10% of rolls give a few idle poses, 70% give a pecking routine followed by idle
 * poses, and the rest give a short walk to a nearby point in the hangout. The single sequence
 * tween holds all queued steps, so only one episode plays at a time.
 */
using System.Linq;
using Godot;
using ExTween;
using ExTween.Tweens;
using WelteVikCore.Core;
using WelteVikGodot.Extensions;
using WelteVikGodot.Tweenables;
using BirdGame.Birds;
using BirdGameData.Core;
using BirdGameData.Serialization;

namespace BirdGame.Birds;

public class BirdActionGroundEatSeeds : BirdAction
{
    public Hangout Hangout { get; }
    
    private readonly NoiseBasedRng _random;

    private readonly SequenceTween _tween = new();

    /// <summary>
    /// The hangout is passed in as an AnimatedHangout but exposed through the Hangout property.
    /// </summary>
    public BirdActionGroundEatSeeds(Bird bird, AnimatedHangout hangout, NoiseBasedRng random) : base(bird)
    {
        Hangout = hangout;
        _random = random;
    }

    public override void OnStart()
    {
        Bird.Visuals.AnimateIdle(false);
    }

    public override void OnReplace()
    {
    }

    
    public override void Update(float dt)
    {
        // The sequence is cleared once finished, so the IsDone check below then triggers a refill
        // and the next episode starts on the same frame.
        _tween.UpdateAndClearIfDone(dt);
        if (_tween.IsDone())
        {
            ReplenishTween();
        }
    }

    private void ReplenishTween()
    {
        // Both times are drawn once per episode. The body tilt lock time is split into two waits
        // around the head lift, and the linger time is shared across the idle poses.
        var bodyTiltLockTime = new RandomizedBirdStat(1.2f, 0.15f).Calculate(_random);
        var totalLingerTime = Bird.Resource.StatWanderStallTime.Calculate(_random);
        var roll = _random.NextFloat();
        if (roll < 0.1f)
        {
            var count = _random.NextInt(1, 4);
            for (var i = 0; i < count; i++)
            {
                // The linger time is divided evenly across the poses. For example, 3 seconds with
                // count 3 gives three poses of 1 second each.
                AnimateRandomPose(BirdDirection.FromRandom(_random), totalLingerTime / count);
            }
        }
        else if (roll < 0.8f)
        {
            // The head is aimed straight along the body so that the pecking motion comes only from
            // body tilt.
            var eatingDirection = BirdDirection.FromRandom(_random) with
            {
                HeadRelativeDirection = 0,
                HeadTiltDegrees = 0,
            };

            _tween.Add(new CallbackTween(() =>
            {
                Bird.Visuals.AnimateIdle(true);
                Bird.SetDirectionWithoutChangingAnimation(eatingDirection);
            }));

            // Tilt angles are negative for leaning down: -20 to settle, -45 for each peck bottom,
            // and -30 between pecks. The final +20 leans back up.
            _tween.Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(-20, 0.1f, Ease.QuadFastSlow));

            var eatingPecks = _random.NextInt(3, 6);
            for (var i = 0; i < eatingPecks; i++)
            {
                _tween.Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(-45, 0.05f, Ease.QuadFastSlow))
                    .Add(new WaitSecondsTween(_random.NextFloat(0f, 0.2f)))
                    .Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(-30, 0.1f, Ease.QuadFastSlow));
            }

            _tween.Add(new WaitSecondsTween(bodyTiltLockTime / 2))
                .Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(20, 0.1f, Ease.QuadFastSlow))
                .Add(new CallbackTween(() =>
                {
                    // The current body tilt is saved before the direction change and restored
                    // after it. This keeps the tilt tween in progress continuous, in case setting
                    // the direction alters it.
                    var tilt = Bird.Visuals.TweenableExtraBodyTiltDegrees.Value;
                    Bird.SetDirectionWithoutChangingAnimation(eatingDirection with { HeadTiltDegrees = -45 });
                    Bird.Visuals.TweenableExtraBodyTiltDegrees.Value = tilt;
                }))
                .Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(0, 0.2f, Ease.QuadSlowFast))
                .Add(new CallbackTween(() =>
                {
                    var tilt = Bird.Visuals.TweenableExtraBodyTiltDegrees.Value;
                    Bird.SetDirectionWithoutChangingAnimation(eatingDirection with { HeadTiltDegrees = 0 });
                    Bird.Visuals.TweenableExtraBodyTiltDegrees.Value = tilt;
                }))
                .Add(new WaitSecondsTween(bodyTiltLockTime / 2));

            var postPecks = _random.NextInt(1, 4);
            for (var i = 0; i < postPecks; i++)
            {
                AnimateRandomPose(BirdDirection.FromRandom(_random), totalLingerTime / postPecks);
            }
        }
        else
        {
            // Samples three random points in the hangout, falling back to its canonical position,
            // and walks to the closest. This keeps steps short.
            var moveToHere = new[]
                {
                    Hangout.GetRandomPointOrDefault(_random, Hangout.CanonicalPosition),
                    Hangout.GetRandomPointOrDefault(_random, Hangout.CanonicalPosition),
                    Hangout.GetRandomPointOrDefault(_random, Hangout.CanonicalPosition),
                }
                .MinBy(a => Bird.GlobalPosition.DistanceSquaredTo(a));
            var distance = moveToHere.DistanceTo(Bird.GlobalPosition);
            var tweenable = Bird.TweenableGlobalPosition();
            // The duration makes the walk run at the ground move speed. For example, 2 units at a
            // speed of 4 take 0.5 seconds.
            var time = distance / Bird.Resource.StatGroundMoveSpeed;
            _tween.Add(tweenable.TweenTo(moveToHere, time, Ease.CubicFastSlow));
        }
    }

    /// <summary>
    /// Queues one pose: face the given direction in idle animation, ease any leftover body tilt
    /// back to 0 over 0.15 seconds, then hold the idle animation for freezeTime seconds.
    /// </summary>
    private void AnimateRandomPose(BirdDirection direction, float freezeTime)
    {
        _tween.Add(new CallbackTween(() => Bird.AnimateIdleAndSetDirection(direction)))
            .Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(0, 0.15f, Ease.QuadFastSlow))
            .Add(Bird.Visuals.GenerateIdleAnimation(Bird.Resource.BirdIdleAnimation, freezeTime));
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
        return true;
    }
}
