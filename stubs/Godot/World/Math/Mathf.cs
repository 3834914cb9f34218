// Stand-in for the Godot engine's C# API: Mathf, the engine's float maths helpers.
using System;

namespace Godot;

public static partial class Mathf
{
    public const float Pi = MathF.PI;
    public const float Tau = MathF.PI * 2f;
    public const float Epsilon = 1e-06f;

    public static float Abs(float s) => MathF.Abs(s);

    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Max(float a, float b) => MathF.Max(a, b);

    public static int Min(int a, int b) => Math.Min(a, b);
    public static float Min(float a, float b) => MathF.Min(a, b);

    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

    public static float Sin(float s) => MathF.Sin(s);
    public static float Cos(float s) => MathF.Cos(s);
    public static float Tan(float s) => MathF.Tan(s);
    public static float Atan(float s) => MathF.Atan(s);
    public static float Round(float s) => MathF.Round(s, MidpointRounding.AwayFromZero);

    public static float DegToRad(float deg) => deg * (Pi / 180f);
    public static float RadToDeg(float rad) => rad * (180f / Pi);

    public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;

    public static float MoveToward(float from, float to, float delta) =>
        MathF.Abs(to - from) <= delta ? to : from + MathF.Sign(to - from) * delta;

    public static bool IsZeroApprox(float s) => MathF.Abs(s) < Epsilon;

    public static float LinearToDb(float linear) => MathF.Log(linear) * 8.685889638065037f;
    public static float DbToLinear(float db) => MathF.Exp(db * 0.11512925464970228f);
}
