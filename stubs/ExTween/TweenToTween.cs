// Replaces the ExTween tween library: the tween made by Tweenable.TweenTo.
using System;

namespace ExTween;

public partial class TweenToTween<T> : ITween
{
    private readonly Tweenable<T> _tweenable;
    private readonly T _target;
    private readonly float _duration;
    private readonly Func<float, float> _ease;
    private T _start;
    private bool _hasStarted;
    private float _elapsed;

    public TweenToTween(Tweenable<T> tweenable, T target, float duration, Func<float, float> ease)
    {
        _tweenable = tweenable;
        _target = target;
        _duration = duration;
        _ease = ease;
    }

    public float Update(float dt)
    {
        if (IsDone())
        {
            return dt;
        }

        if (!_hasStarted)
        {
            _hasStarted = true;
            _start = _tweenable.Value;
        }

        var remaining = _duration - _elapsed;
        if (dt < remaining)
        {
            _elapsed += dt;
            _tweenable.Value = _tweenable.Lerp(_start, _target, _ease(_elapsed / _duration));
            return 0;
        }

        _elapsed = _duration;
        _tweenable.Value = _target;
        return dt - remaining;
    }

    public bool IsDone() => _hasStarted && _elapsed >= _duration;

    public void Reset()
    {
        _hasStarted = false;
        _elapsed = 0;
    }

    public void SkipToEnd()
    {
        if (IsDone())
        {
            return;
        }

        _hasStarted = true;
        _elapsed = _duration;
        _tweenable.Value = _target;
    }
}
