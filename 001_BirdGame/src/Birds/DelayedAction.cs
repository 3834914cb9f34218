using System;

namespace BirdGame.Birds;

/// <summary>
/// Counts a delay down; the caller checks IsDone and calls Execute, which never checks the delay
/// itself.
/// </summary>
public class DelayedAction
{
    private readonly Action _doThing;
    private float _delayDuration;

    public DelayedAction(float delayDuration, Action doThing)
    {
        _delayDuration = delayDuration;
        _doThing = doThing;
    }

    public bool IsDone()
    {
        // A zero or negative delay counts as done before any tick.
        return _delayDuration <= 0f;
    }

    public void Tick(float dt)
    {
        _delayDuration -= dt;
    }

    public void Execute()
    {
        _doThing.Invoke();
    }
}
