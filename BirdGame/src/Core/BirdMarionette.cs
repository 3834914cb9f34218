/*
 * Stands in for a Bird that may not exist yet, holding its action and a delete request until
 * RegisterRealBird supplies the real node. Setting PendingAction applies it at once if a bird is
 * registered, and also keeps it to replay on registration.
 */
using BirdGame.Birds;
using BirdGame.BirdAi;
using Godot;
using System;

namespace BirdGame.Core;

public class BirdMarionette
{
    public Bird? RealBird { get; private set; }

    private Func<Bird, BirdAction>? _pendingAction;

    private bool _shouldDestroy;

    public Func<Bird, BirdAction>? PendingAction
    {
        set
        {
            ApplyPendingAction(value);
            _pendingAction = value;
        }
    }

    public IBirdCommand? MostRecentCommand { get; set; }

    private void ApplyPendingAction(Func<Bird, BirdAction>? value)
    {
        if (RealBird != null && value != null)
        {
            RealBird.CurrentAction = value(RealBird);
        }
    }

    public void RegisterRealBird(Bird bird)
    {
        RealBird = bird;

        ApplyPendingAction(_pendingAction);

        if (_shouldDestroy)
        {
            bird.QueueFree();
        }
    }

    public void Delete()
    {
        // Before registration only the flag takes effect, and RegisterRealBird frees the bird as
        // soon as it arrives.
        RealBird?.QueueFree();

        _shouldDestroy = true;
    }
}
