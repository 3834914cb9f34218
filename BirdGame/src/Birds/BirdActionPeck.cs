/*
 * Keeps a grounded bird at a hangout, alternating bursts of pecking with pauses of idle head and
 * body movement. OnStart sets the bird's direction from its horizontal offset to the hangout
 * center. Update runs two timers. The dance timer plays a short random head-and-tilt tween, but
 * only when the peck loop is not the current visuals tween and the stop tween has finished. The
 * action timer calls ChooseAnimation, which toggles between the looping peck tween and a tween
 * back to zero tilt. Both of those tweens are built once and reused.
 */
using Godot;
using ExTween;
using ExTween.Tweens;
using WelteVikCore.Core;

namespace BirdGame.Birds;

public class BirdActionPeck : BirdAction
{
    private readonly NoiseBasedRng _noiseBasedRng;
    private float _danceTimer;
    private readonly SequenceTween _peckTween;
    private readonly SequenceTween _stopPeckingTween;
    private readonly Hangout _hangout;
    /// <summary>
    /// The first peck burst starts after one second.
    /// </summary>
    private float _actionTimer = 1f;

    public BirdActionPeck(Bird bird, Hangout hangout, NoiseBasedRng noiseBasedRng) : base(bird)
    {
        _hangout = hangout;
        _noiseBasedRng = noiseBasedRng;
        var duration = 0.07f;
        // Each loop resets the head, snaps tilt to -5 degrees, plays the peck sound, then tilts to
        // 20 degrees over 0.07 seconds. Looping repeats the whole sequence.
        _peckTween = new SequenceTween()
            .Add(new CallbackTween(() =>
            {
                Bird.Visuals.SetHeadDirection(0, 0f);
            }))
            .Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.CallbackSetTo(-5))
            .Add(new CallbackTween(() =>
            {
                Bird.PlayPeckSound();
            }))
            .Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(20, duration, Ease.QuadSlowFast))
            .SetLooping(true);

        _stopPeckingTween = new SequenceTween()
            .Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(0, 0.1f, Ease.QuadFastSlow));
    }

    public override void OnStart()
    {
        var center = new Vector2(_hangout.CanonicalPosition.X, _hangout.CanonicalPosition.Z);
        var birdPosition = new Vector2(Bird.GlobalPosition.X, Bird.GlobalPosition.Z);
        var fromCenter = birdPosition - center;
        // The direction uses only the X and Z offset from the hangout center, so height
        // differences are ignored.
        var angleRadians = fromCenter.Angle();

        Bird.Visuals.SetDirection(new BirdGameData.Serialization.BirdDirection(angleRadians, 0, 0));
        Bird.Visuals.AnimateSideways();
    }

    public override void OnReplace()
    {
    }

    public override void Update(float dt)
    {
        _actionTimer -= dt;

        // Dance moves start only while the bird is neither pecking nor easing back from a peck, so
        // they do not replace those tweens.
        if (Bird.Visuals.CurrentTween != _peckTween && _stopPeckingTween.IsDone())
        {
            _danceTimer -= dt;
            if (_danceTimer < 0)
            {
                var destinationAngle = _noiseBasedRng.NextFloat(-5, 20);

                Bird.Visuals.SetTween(new SequenceTween()
                    .Add(new CallbackTween(() =>
                    {
                        Bird.Visuals.SetHeadDirection(_noiseBasedRng.NextRadian() / 2f, _noiseBasedRng.NextFloat(-30, 30));
                        // Tilt first overshoots to 1.2 times the target, for example 24 degrees
                        // for a target of 20. It then eases back to the target over 0.15 seconds.
                        Bird.Visuals.TweenableExtraBodyTiltDegrees.Value = destinationAngle * 1.2f;
                    }))
                    .Add(Bird.Visuals.TweenableExtraBodyTiltDegrees.TweenTo(
                        destinationAngle,
                        0.15f,
                        Ease.QuadFastSlow)));
                _danceTimer = 0.5f + _noiseBasedRng.NextFloat();
            }
        }

        if (_actionTimer <= 0)
        {
            var tween = ChooseAnimation();
            if (tween != null)
            {
                Bird.Visuals.SetTween(tween);
            }
        }
    }

    private SequenceTween ChooseAnimation()
    {
        if (Bird.Visuals.CurrentTween != _peckTween)
        {
            // A pecking burst lasts 0.5 seconds plus a random amount. The pause after it has a
            // base one second longer, 1.5 seconds plus a random amount.
            _actionTimer = 0.5f + _noiseBasedRng.NextFloat();
            return _peckTween;
        }
        _actionTimer = 1.5f + _noiseBasedRng.NextFloat();
        return _stopPeckingTween;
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
