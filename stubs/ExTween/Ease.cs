// Replaces the ExTween tween library: easing functions, each mapping progress 0..1 to eased progress 0..1.
using System;

namespace ExTween;

public static partial class Ease
{
    public static float Linear(float t) => t;

    public static float QuadSlowFast(float t) => t * t;

    public static float QuadFastSlow(float t) => 1 - (1 - t) * (1 - t);

    public static float QuadSlowFastSlow(float t) => t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);

    public static float CubicSlowFast(float t) => t * t * t;

    public static float CubicFastSlow(float t) => 1 - (1 - t) * (1 - t) * (1 - t);

    public static float SineSlowFast(float t) => 1 - MathF.Cos(t * MathF.PI / 2);

    public static float SineFastSlow(float t) => MathF.Sin(t * MathF.PI / 2);
}
