/*
 * Circles a flying bird around a center point at a fixed radius. The constructor builds a closed,
 * horizontal, 16-point ring as a baked Curve3D. OnStart finds the place on the ring nearest the
 * bird so the loop starts there. Update advances along the ring by fly speed times dt and wraps at
 * the ring's length.
 */
using System;
using Godot;
using WelteVikCore.Core;

namespace BirdGame.Birds;

public class BirdActionSoar : BirdAction
{
    private readonly Curve3D _curve;
    private readonly float _curveLength;
    private float _positionAlongCurve;

    public BirdActionSoar(Bird bird, Vector3 targetCenter, float radius) : base(bird)
    {
        _curve = new Curve3D();
        const float points = 16;
        const float rotationSpan = Mathf.Pi * 2;
        // Points run from i=1 to 16, covering angles 2π/16 through 2π. The last point lies at the
        // angle-0 position, and Closed joins it back to the first.
        for (var i = 1; i < points + 1; i++)
        {
            var progress = rotationSpan * i / points;
            var relativePoint = GetRelativePointForRadian(radius, progress);
            _curve.AddPoint(targetCenter + relativePoint);
        }

        _curve.Closed = true;
        _curveLength = _curve.GetBakedLength();
    }

    private static Vector3 GetRelativePointForRadian(float radius, float radian)
    {
        return new Vector3(MathF.Sin(radian), 0, MathF.Cos(radian)) * radius;
    }

    public override void OnStart()
    {
        Bird.Visuals.AnimateSoar();
        var closestDistance = float.MaxValue;
        var birdPosition = Bird.GlobalPosition;
        // The search samples every whole unit of baked length, so the start point is accurate to
        // about one unit. A ring shorter than 1 unit is only sampled at 0.
        for (var i = 0f; i < _curveLength; i++)
        {
            var distance = birdPosition.DistanceSquaredTo(_curve.SampleBaked(i));
            if (distance < closestDistance)
            {
                closestDistance = distance;
                _positionAlongCurve = i;
            }
        }
    }

    public override void OnReplace()
    {
    }

    public override void Update(float dt)
    {
        _positionAlongCurve += dt * Bird.Resource.StatFlySpeed;
        // Modulo keeps the offset on the ring; with a length of 100, an offset of 101.5 becomes
        // 1.5.
        _positionAlongCurve %= _curveLength;
        Bird.GlobalPosition = GetDesiredPositionAlongCurve();
    }

    public Vector3 GetDesiredPositionAlongCurve()
    {
        return _curve.SampleBaked(_positionAlongCurve);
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
        return true;
    }
}
