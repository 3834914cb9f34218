/*
 * Lets a grounded bird waddle between nearby hangout points, with a side-to-side body wiggle while
 * it walks. Update either moves toward _targetPosition or, when there is none, runs a pose tween
 * that is refilled whenever it finishes. Each refill either queues idle poses or sets a new
 * target. The wiggle strength rises while walking and decays while idle. It is applied every frame
 * as a sine-wave tilt of the body.
 */
using Godot;
using System.Linq;
using BirdGame.Birds;
using BirdGameData.Serialization;
using BirdGameData.Core;
using WelteVikCore.Core;
using ExTween;
using ExTween.Tweens;

namespace BirdGame.BirdAi;
public class BirdActionGroundWaddle : BirdAction
{
    /// <summary>
    /// Null means idle. Clearing it when the target is reached lets the idle branch run in that
    /// same frame.
    /// </summary>
    Vector3? _targetPosition;
    ClampedFloat _wiggleMagnitude = new ClampedFloat(0, 0, 1);
    float _elapsedTime = 0;
    readonly SequenceTween _poseTween = new();

    private readonly AnimatedHangout _hangout;
    private readonly NoiseBasedRng _random;

    public BirdActionGroundWaddle(Bird bird, AnimatedHangout hangout, NoiseBasedRng random) : base(bird)
    {
        _hangout = hangout;
        _random = random;
    }

    public override void OnStart()
    {
        
    }
    public override void OnReplace()
    {
        
    }

    public override void Update(float dt)
    {
        _elapsedTime += dt;
        if (_targetPosition is not null)
        {
            var pos = Bird.GlobalPosition;
            var reached = BirdActionWander.MoveTowardPoint(dt, _targetPosition.Value, ref pos, Bird);
            if (reached)
            {
                _targetPosition = null;
            }

            Bird.GlobalPosition = pos;
            
            // The wiggle builds at 10 per second and decays at 5 per second below, so it fades out
            // half as fast as it grows.
            _wiggleMagnitude += dt * 10f;
        }
        if (_targetPosition is null)
        {
            if (_poseTween.IsDone())
            {
                _poseTween.Clear();
                ReplenishTween();
            }
            // The pose tween only advances while idle, so idle poses freeze during a walk.
            _poseTween.Update(dt);

            _wiggleMagnitude -= dt * 5f;
        }

        // Oscillates about 4.8 times per second. With a wiggle of 1 the body tilt swings between
        // +10 and −10 degrees.
        Bird.Visuals.TweenableExtraBodyTiltDegrees.Value = Mathf.Sin(_elapsedTime * 30f) * _wiggleMagnitude * 10;
    }

    private void ReplenishTween()
    {
        Bird.Visuals.AnimateIdle(false);

        var randomNumber = _random.NextFloat();

        float stallTime = Bird.Resource.StatWanderStallTime.Calculate(_random);

        // 40% of refills queue between one and a few idle poses that share the stall time;
        // otherwise the bird walks.
        if (randomNumber < 0.4f)
        {
            var numberOfIdles = _random.NextInt(1, 4);
            for (int i = 0; i < numberOfIdles; i++)
            {
                _poseTween.Add(new CallbackTween(() => {
                    Bird.AnimateIdleAndSetDirection(BirdDirection.FromRandom(_random));
                })).Add(Bird.Visuals.GenerateIdleAnimation(Bird.Resource.BirdIdleAnimation, stallTime/numberOfIdles));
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

            // Picks the nearest of three random hangout points, which keeps each walk short.
            _targetPosition = targetCandidates.MinBy(a => Bird.GlobalPosition.DistanceSquaredTo(a));
        }
    }

    public override bool IsFlying()
    {
        return false;
    }
    public override bool ShouldFaceMovementDirection()
    {
        return _targetPosition is not null;
    }

    public override bool IsAbleToThink()
    {
        return true;
    }
}
