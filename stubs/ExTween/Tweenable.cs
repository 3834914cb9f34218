// Replaces the ExTween tween library: a value that tweens can drive, either held here or reached through a getter and setter.
using System;
using ExTween.Tweens;

namespace ExTween;

public abstract partial class Tweenable<T>
{
    private readonly Func<T> _getter;
    private readonly Action<T> _setter;
    private T _value;

    protected Tweenable() : this(default(T))
    {
    }

    protected Tweenable(T initialValue)
    {
        _value = initialValue;
        _getter = () => _value;
        _setter = value => _value = value;
    }

    protected Tweenable(Func<T> getter, Action<T> setter)
    {
        _getter = getter;
        _setter = setter;
    }

    public T Value
    {
        get => _getter();
        set => _setter(value);
    }

    /// <summary>The value at percent (0..1, or beyond for overshooting eases) of the way from start to end.</summary>
    public abstract T Lerp(T start, T end, float percent);

    /// <summary>A tween that moves Value from wherever it is when the tween starts to <paramref name="to"/>.</summary>
    public ITween TweenTo(T to, float seconds, Func<float, float> ease) => new TweenToTween<T>(this, to, seconds, ease);

    /// <summary>A tween that sets Value to target when it is reached, taking no time.</summary>
    public ITween CallbackSetTo(T target) => new CallbackTween(() => Value = target);

    public static implicit operator T(Tweenable<T> tweenable) => tweenable.Value;
}
