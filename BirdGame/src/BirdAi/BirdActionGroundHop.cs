/*
 * Moves a grounded bird around its hangout in hops, alternating between standing still with idle
 * dances and moving to a new point. Update handles everything: it simulates the hop height under
 * constant gravity, moves a separate ground position toward the target while Moving, and drives
 * one SequenceTween holding the poses. In Stopped, a new batch of tweens is queued only after the
 * bird has landed and the previous batch has finished. ReplenishStoppedTween either queues another
 * dance or switches to Moving. When MoveTowardPoint reports the target reached, the state returns
 * to Stopped.
 */
using Godot;
using System.Linq;
using BirdGame.Birds;
using BirdGameData.Serialization;
using WelteVikCore.Core;
using ExTween;
using ExTween.Tweens;
using BirdGameData.Core;

namespace BirdGame.BirdAi;
public class BirdActionGroundHop : BirdAction
{
    enum State
    {
        Stopped,
        Moving
    }
    State _state = State.Stopped;
    /// <summary>
    /// Horizontal position on the ground; the drawn position adds _currentHeight on top of it.
    /// </summary>
    Vector3 _groundPosition;
    Vector3 _targetPosition;
    float _currentHeight = 0;
    float _jumpVelocity = 0;
    /// <summary>
    /// Set after the first stop, so that first stop is always a dance.
    /// </summary>
    bool _hasRunOnce = false;
    /// <summary>
    /// Only toggled by the Bounce callback. While true, the bird keeps bouncing in place without
    /// moving forward.
    /// </summary>
    bool _isPaused = false;

    private readonly SequenceTween _poseTween = new();

    private readonly AnimatedHangout _hangout;
    private readonly NoiseBasedRng _random;

    public BirdActionGroundHop(Bird bird, AnimatedHangout hangout, NoiseBasedRng random) : base(bird)
    {
        _hangout = hangout;
        _random = random;
    }

    public override void OnStart()
    {
        _groundPosition = Bird.GlobalPosition;
        SetState(State.Stopped);
    }
    public override void OnReplace()
    {
        
    }

    public override void Update(float dt)
    {
        // Gravity of 30 units/s². A hop launched at 2 units/s rises for about 0.067 s and peaks
        // near 0.067 units.
        _currentHeight += _jumpVelocity * dt;
        _jumpVelocity -= dt * 30f;

        // Clamping at zero is what lets the Moving branch below detect a landing and launch the
        // next hop.
        if (_currentHeight < 0)
        {
            _currentHeight = 0;
        }

        if (_state == State.Moving)
        {
            if (_currentHeight <= 0)
            {
                // A Bounce bird's hop comes from its idle animation, so no jump velocity is added
                // here.
                _jumpVelocity = Bird.Resource.BirdIdleAnimation == BirdIdleAnimationType.Bounce ? 0 : 2f;
            }

            if (!_isPaused)
            {
                if (BirdActionWander.MoveTowardPoint(dt, _targetPosition, ref _groundPosition, Bird))
                {
                    SetState(State.Stopped);
                }
            }

            
            // Each finished cycle queues a 0.5 s idle animation. For Bounce birds it also queues a
            // callback that flips _isPaused, so movement runs on one cycle and pauses on the next.
            if (_poseTween.IsDone())
            {
                _poseTween.Clear();

                _poseTween.Add(Bird.Visuals.GenerateIdleAnimation(Bird.Resource.BirdIdleAnimation, 0.5f));

                if (Bird.Resource.BirdIdleAnimation == BirdIdleAnimationType.Bounce)
                {
                    _poseTween.Add(new CallbackTween(() => {
                        _isPaused = !_isPaused;
                    }));
                }
            }
        }
        
        Bird.GlobalPosition = _groundPosition + new Vector3(0, _currentHeight, 0);

        if (_state == State.Stopped)
        {
            // Waiting for height zero makes a hop finish landing before the next dance or move
            // starts.
            if (_currentHeight == 0 && _poseTween.IsDone())
            {
                _poseTween.Clear();
                ReplenishStoppedTween();
            }
        }

        _poseTween.Update(dt);
    }

    private void SetState(State newState)
    {
        if (newState == State.Stopped)
        {
            //Do nothing
        }
        else if (newState == State.Moving)
        {
            // Finishes any dance still in progress so its last pose is applied before the queue is
            // emptied.
            _poseTween.SkipToEnd();
            _poseTween.Clear();

            var targetCandidates = new Vector3[3]
            {
                _hangout.GetRandomPoint(_random).GetValueOrDefault(),
                _hangout.GetRandomPoint(_random).GetValueOrDefault(),
                _hangout.GetRandomPoint(_random).GetValueOrDefault()
            };

            _groundPosition = Bird.GlobalPosition;
            // Chooses the farthest of three random hangout points, so each move tends to cover
            // ground.
            _targetPosition = targetCandidates.MaxBy(a => Bird.GlobalPosition.DistanceSquaredTo(a));

            // Offset from the target to the start in the horizontal plane. It is captured now, and
            // the queued callback turns the bird to face it on the next tween update.
            Vector2 offset = new Vector2(_groundPosition.X, _groundPosition.Z) - new Vector2(_targetPosition.X, _targetPosition.Z);
            _poseTween.Add(new CallbackTween(() => {
                FaceTowardsOffset(Bird.Visuals, offset, 0);
                Bird.Visuals.AnimateIdle(false);
            }));
        }

        _state = newState;
    }

    /// <summary>
    /// Sets only the body angle from the offset, with the head straight relative to the body.
    /// </summary>
    public static void FaceTowardsOffset(BirdVisuals birdVisuals, Vector2 offset, float headTiltDegrees)
    {
        birdVisuals.SetDirection(new BirdDirection(
            BodyDirection: offset.Angle(),
            HeadRelativeDirection: 0,
            headTiltDegrees
        ));
    }

    private void ReplenishStoppedTween()
    {
        float dancingTime = Bird.Resource.StatWanderStallTime.Calculate(_random);

        
        // The first stop always queues a dance. The roll below waits until that dance has
        // finished.
        if (!_hasRunOnce)
        {
            DoIdleDance(dancingTime);
            _hasRunOnce = true;
            return;
        }

        // After the first stop, 60% of rolls give another dance and 40% start a move.
        if (_random.NextFloat() < 0.6f)
        {
            DoIdleDance(dancingTime);
            return;
        }

        SetState(State.Moving);
    }
    private void DoIdleDance(float stallTime)
    {
        int numberOfIdles = _random.NextInt(1, 4);

        // For example, a stall time of 3 s split over 3 idles gives 1 s each.
        float secondsPerIdle = stallTime / numberOfIdles;

        for (int i = 0; i < numberOfIdles; i++)
        {
            // Each idle first faces a random direction, then plays a head idle for its share of
            // the time.
            _poseTween.Add(new CallbackTween(() => {
                Bird.AnimateIdleAndSetDirection(BirdDirection.FromRandom(_random));
            })).Add(Bird.Visuals.GenerateIdleAnimation(BirdIdleAnimationType.Head, secondsPerIdle));
        }
    }

    public override bool IsFlying()
    {
        return false;
    }
    /// <summary>
    /// Returns false because facing is set explicitly through FaceTowardsOffset when a move starts.
    /// </summary>
    public override bool ShouldFaceMovementDirection()
    {
        return false;
    }

    public override bool IsAbleToThink()
    {
        return true;
    }
}
