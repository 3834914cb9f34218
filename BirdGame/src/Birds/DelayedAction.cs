/*
 * Holds an action and a countdown: callers subtract elapsed time with Tick, poll IsDone, then call
 * Execute themselves.
 */
using System;

namespace BirdGame.Birds;

public class DelayedAction
{
    private readonly Action _action;
    private float _delayDuration;

    public DelayedAction(float delayDuration, Action action)
    {
        _delayDuration = delayDuration;
        _action = action;
    }

    public bool IsDone()
    {
        // A zero or negative delay counts as done at once.
        return _delayDuration <= 0f;
    }

    public void Tick(float dt)
    {
        _delayDuration -= dt;
    }

    public void Execute()
    {
        _action.Invoke();
    }
}
