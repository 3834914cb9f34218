// Replaces the ExTween tween library: a tweenable int, rounded to the nearest whole number along the way.
using System;

namespace ExTween;

public partial class TweenableInt : Tweenable<int>
{
    public TweenableInt()
    {
    }

    public TweenableInt(int initialValue) : base(initialValue)
    {
    }

    public TweenableInt(Func<int> getter, Action<int> setter) : base(getter, setter)
    {
    }

    public override int Lerp(int start, int end, float percent) =>
        (int)MathF.Round(start + (end - start) * percent);
}
