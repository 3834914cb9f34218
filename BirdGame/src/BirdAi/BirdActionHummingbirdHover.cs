/*
 * Drives a hummingbird that hovers in place and darts between hangout points, entirely through one
 * SequenceTween. The tween is refilled whenever it finishes. Each refill either queues a few hover
 * poses with a forward body tilt and a wait, or queues a timed glide to the nearest of three
 * random points. _isMoving is set and cleared by callbacks around the glide, so the bird faces its
 * movement direction only while gliding.
 */
using Godot;
using System.Linq;
using System.Collections.Generic;
using BirdGame.Birds;
using BirdGameData.Serialization;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;
using ExTween;
using ExTween.Tweens;

namespace BirdGame.BirdAi;
public class BirdActionHummingbirdHover : BirdAction
{
    bool _isMoving = false;
    readonly SequenceTween _tween = new();

    private readonly AnimatedHangout _hangout;
    private readonly NoiseBasedRng _random;

    public BirdActionHummingbirdHover(Bird bird, AnimatedHangout hangout, NoiseBasedRng random) : base(bird)
    {
        _hangout = hangout;
        _random = random;
    }

    public override void OnStart()
    {
        Bird.Visuals.AnimateFly();
    }
    public override void OnReplace()
    {
        
    }

    public override void Update(float dt)
    {
        // The tween updates before the IsDone check, so a refill queued here starts advancing on
        // the next frame.
        _tween.Update(dt);

        if (_tween.IsDone())
        {
            ReplenishTween();
        }
    }

    private void ReplenishTween()
    {
        var randomNumber = _random.NextFloat();

        // The stall time is drawn on both branches, so the random draws happen in the same order
        // whichever branch is taken.
        float stallTime = Bird.Resource.StatWanderStallTime.Calculate(_random);

        if (randomNumber < 0.4f)
        {
            var numberOfIdles = _random.NextInt(1, 4);
            for (int i = 0; i < numberOfIdles; i++)
            {
                var direction = BirdDirection.FromRandom(_random);

                _tween
                .Add(new CallbackTween(() => {
                    // Turns the bird without restarting the fly animation set in OnStart.
                    Bird.SetDirectionWithoutChangingAnimation(direction);
                }))
                .Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(
                    to: _random.NextFloat() * -20f - 10,
                    seconds: 0.15f,
                    Ease.QuadFastSlow
                ))
                .Add(new WaitSecondsTween(stallTime/numberOfIdles));
            }
        }
        else
        {
            var targetCandidates = new Vector3[3]
            {
                _hangout.GetRandomPoint(_random).GetValueOrDefault(),
                _hangout.GetRandomPoint(_random).GetValueOrDefault(),
                _hangout.GetRandomPoint(_random).GetValueOrDefault()
            };
            var selectedPoint = targetCandidates.MinBy(a => Bird.GlobalPosition.DistanceSquaredTo(a));

            float distance = selectedPoint.DistanceTo(Bird.GlobalPosition);
            
            var tweenableGlobalPosition = Bird.TweenableGlobalPosition();

            // Travel time grows with distance. For example, 6 units at a move speed of 3 gives a 2
            // s glide.
            var moveTime = distance / Bird.Resource.StatGroundMoveSpeed;
            _tween
            .Add(new CallbackTween(() => {
                    _isMoving = true;
            }))
            .Add(new MultiplexTween()
                .Add(
                    Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(
                        to: 0,
                        seconds: moveTime,
                        Ease.QuadFastSlow
                    )
                )
                .Add(
                    tweenableGlobalPosition.TweenTo(
                        to: selectedPoint,
                        seconds: moveTime,
                        Ease.CubicFastSlow
                    )
                )
            )
            .Add(new CallbackTween(() => {
                    _isMoving = false;
            })
            );
        }
    }

    public override bool IsFlying()
    {
        return true;
    }
    public override bool ShouldFaceMovementDirection()
    {
        return _isMoving;
    }

    public override bool IsAbleToThink()
    {
        return true;
    }
}
