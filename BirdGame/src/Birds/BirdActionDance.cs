/*
 * Keeps a grounded bird cycling through idle poses. Update plays one queued sequence of poses, and
 * when that sequence finishes it clears it and ReplenishTween builds the next one, so the dance
 * runs until the action is replaced.
 */
using ExTween;
using ExTween.Tweens;
using WelteVikCore.Core;
using BirdGameData.Serialization;

namespace BirdGame.Birds;

public class BirdActionDance : BirdAction
{
    private readonly NoiseBasedRng _random;
    private readonly SequenceTween _poseTween = new();
    
    public BirdActionDance(Bird bird, NoiseBasedRng random) : base(bird)
    {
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
        // Clearing before refilling matters: Add appends, so the finished steps would otherwise
        // stay at the front of the sequence.
        if (_poseTween.IsDone())
        {
            _poseTween.Clear();
            ReplenishTween();
        }

        _poseTween.Update(dt);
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

    /// <summary>
    /// Picks one of two patterns from a random boolean: a run of short poses held 0.5 to 2 seconds
    /// each, or a single long pose held 3 to 5 seconds. Each pose's direction is drawn inside its
    /// callback, so it is chosen when the pose plays, not when it is queued.
    /// </summary>
    private void ReplenishTween()
    {
        Bird.Visuals.AnimateIdle(false);
        if (_random.NextBool())
        {
            for (var i = 0; i < _random.NextInt(3, 6); i++)
            {
                _poseTween.Add(new CallbackTween(() => Bird.AnimateIdleAndSetDirection(BirdDirection.FromRandom(_random))))
                    .Add(Bird.Visuals.GenerateIdleAnimation(Bird.Resource.BirdIdleAnimation,
                        _random.NextFloat(0.5f, 2f)));
            }
        }
        else
        {
            _poseTween.Add(new CallbackTween(() => Bird.AnimateIdleAndSetDirection(BirdDirection.FromRandom(_random))))
                .Add(Bird.Visuals.GenerateIdleAnimation(Bird.Resource.BirdIdleAnimation,
                    _random.NextFloat(3f, 5f)));
        }
    }
}
