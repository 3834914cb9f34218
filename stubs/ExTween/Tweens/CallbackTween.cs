// Replaces the ExTween tween library: a tween that calls an action once, taking no time.
using System;

namespace ExTween.Tweens;

public partial class CallbackTween : ITween
{
    private readonly Action _callback;
    private bool _isDone;

    public CallbackTween(Action callback)
    {
        _callback = callback;
    }

    public float Update(float dt)
    {
        SkipToEnd();
        return dt;
    }

    public bool IsDone() => _isDone;

    public void Reset()
    {
        _isDone = false;
    }

    public void SkipToEnd()
    {
        if (_isDone)
        {
            return;
        }

        _isDone = true;
        _callback();
    }
}
