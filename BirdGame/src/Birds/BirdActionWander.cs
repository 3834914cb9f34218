/*
 * Walks a grounded bird between random points of its hangout. Update runs a three-state loop.
 * While a target exists, the bird walks toward it at ground move speed. After it arrives, it
 * stalls for a random time and turns to a random direction each time the fidget timer runs out.
 * When the stall ends, a new target is picked. The bird faces its movement only while a target is
 * set.
 */
using Godot;
using WelteVikCore.Core;

namespace BirdGame.Birds;

public class BirdActionWander : BirdAction
{
    private readonly NoiseBasedRng _noiseBasedRng;
    private float _fidgetTimer;
    private readonly Hangout _hangout;
    private float _stallTime;
    private Vector3? _targetPosition;

    public BirdActionWander(Bird bird, Hangout hangout, NoiseBasedRng noiseBasedRng) : base(bird)
    {
        _hangout = hangout;
        _noiseBasedRng = noiseBasedRng;
        // Starting the stall at 1 makes a new bird stand still for a second before it picks its
        // first target.
        _stallTime = 1f;
        _fidgetTimer = 1f;
        _targetPosition = null;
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
        if (_targetPosition != null)
        {
            var position = Bird.GlobalPosition;
            if (MoveTowardPoint(dt, _targetPosition.Value, ref position, Bird))
            {
                _stallTime = GetRandomStallTime();
                _targetPosition = null;
            }
            Bird.GlobalPosition = position;
        }
        else if (_stallTime > 0)
        {
            _stallTime -= dt;
            if (_fidgetTimer > 0)
            {
                _fidgetTimer -= dt;
            }
            else
            {
                // The gap between fidgets is a quarter of a fresh stall-time roll, so a 2-second
                // roll gives a 0.5-second gap.
                _fidgetTimer = GetRandomStallTime() / 4f;
                Bird.AnimateIdleAndSetDirection(BirdGameData.Serialization.BirdDirection.FromRandom(_noiseBasedRng));
            }
        }
        else
        {
            _targetPosition = GetRandomPosition();
        }
    }

    public static bool MoveTowardPoint(float dt, Vector3 target, ref Vector3 position, Bird bird)
    {
        var travel = bird.Resource.StatGroundMoveSpeed * dt;
        var delta = target - position;
        // Squared lengths are compared to avoid a square root. If the target is within one step,
        // the bird lands exactly on it and true signals arrival, so it never overshoots.
        if (delta.LengthSquared() < travel * travel)
        {
            position = target;
            return true;
        }
        // Otherwise the bird moves one full step along the unit direction to the target.
        position = position + delta.Normalized() * travel;
        return false;
    }

    private bool HasTarget()
    {
        return _targetPosition != null;
    }

    private float GetRandomStallTime()
    {
        return Bird.Resource.StatWanderStallTime.Calculate(_noiseBasedRng);
    }

    public override bool IsFlying()
    {
        return false;
    }

    public override bool ShouldFaceMovementDirection()
    {
        return HasTarget();
    }

    public override bool IsAbleToThink()
    {
        return true;
    }

    public Vector3 GetRandomPosition()
    {
        var point = _hangout.GetRandomPoint(_noiseBasedRng);

        // If the hangout gives no point, the bird is sent to the world origin.
        return point ?? Vector3.Zero;
    }
}
