// Replaces the ExTween tween library: a tweenable float.
using System;

namespace ExTween;

public partial class TweenableFloat : Tweenable<float>
{
    public TweenableFloat()
    {
    }

    public TweenableFloat(float initialValue) : base(initialValue)
    {
    }

    public TweenableFloat(Func<float> getter, Action<float> setter) : base(getter, setter)
    {
    }

    public override float Lerp(float start, float end, float percent) => start + (end - start) * percent;
}
