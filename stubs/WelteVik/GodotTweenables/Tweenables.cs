// Replaces the studio framework: ExTween tweenables for Godot's value types.
using System;
using ExTween;
using Godot;
using WelteVikGodot.Core;

namespace WelteVikGodot.Tweenables;

public partial class TweenableVector2 : Tweenable<Vector2>
{
    public TweenableVector2()
    {
    }

    public TweenableVector2(Vector2 initialValue) : base(initialValue)
    {
    }

    public TweenableVector2(Func<Vector2> getter, Action<Vector2> setter) : base(getter, setter)
    {
    }

    public override Vector2 Lerp(Vector2 start, Vector2 end, float percent) => start + (end - start) * percent;
}

public partial class TweenableVector3 : Tweenable<Vector3>
{
    public TweenableVector3()
    {
    }

    public TweenableVector3(Func<Vector3> getter, Action<Vector3> setter) : base(getter, setter)
    {
    }

    public override Vector3 Lerp(Vector3 start, Vector3 end, float percent) => start + (end - start) * percent;

    /// <summary>
    /// A point past target, on the line from the current value through target, by overshoot times
    /// the distance: from (0,0,0) to (1,0,0) with 0.1 gives (1.1,0,0).
    /// </summary>
    public Vector3 OvershootFromCurrent(Vector3 target, float overshoot) => target + (target - Value) * overshoot;
}

public partial class TweenableQuaternion : Tweenable<Quaternion>
{
    public TweenableQuaternion() : base(Quaternion.Identity)
    {
    }

    public TweenableQuaternion(Func<Quaternion> getter, Action<Quaternion> setter) : base(getter, setter)
    {
    }

    /// <summary>Spherical interpolation along the shorter arc.</summary>
    public override Quaternion Lerp(Quaternion start, Quaternion end, float percent) => start.Slerp(end, percent);
}

public partial class TweenableColor : Tweenable<Color>
{
    public TweenableColor(Func<Color> getter, Action<Color> setter) : base(getter, setter)
    {
    }

    public override Color Lerp(Color start, Color end, float percent) => new(
        start.R + (end.R - start.R) * percent,
        start.G + (end.G - start.G) * percent,
        start.B + (end.B - start.B) * percent,
        start.A + (end.A - start.A) * percent);
}

public partial class TweenableRect2 : Tweenable<Rect2>
{
    public TweenableRect2(Func<Rect2> getter, Action<Rect2> setter) : base(getter, setter)
    {
    }

    public override Rect2 Lerp(Rect2 start, Rect2 end, float percent) => start.Lerp(end, percent);
}

/// <summary>Tweenables that read and write a node's own properties.</summary>
public static partial class TweenableNodeExtensions
{
    public static TweenableVector2 TweenableLocalPosition(this Control control) =>
        new(() => control.Position, value => control.Position = value);

    public static TweenableVector3 TweenableLocalPosition(this Node3D node) =>
        new(() => node.Position, value => node.Position = value);

    public static TweenableVector2 TweenableGlobalPosition(this Control control) =>
        new(() => control.GlobalPosition, value => control.GlobalPosition = value);

    public static TweenableVector3 TweenableGlobalPosition(this Node3D node) =>
        new(() => node.GlobalPosition, value => node.GlobalPosition = value);

    public static TweenableVector2 TweenableScale(this Control control) =>
        new(() => control.Scale, value => control.Scale = value);

    public static TweenableVector3 TweenableScale(this Node3D node) =>
        new(() => node.Scale, value => node.Scale = value);

    /// <summary>Reads the x scale; writes the same value to both axes.</summary>
    public static TweenableFloat TweenableUniformScale(this Control control) =>
        new(() => control.Scale.X, value => control.Scale = new Vector2(value, value));

    public static TweenableFloat TweenableLocalRotationRadians(this Control control) =>
        new(() => control.Rotation, value => control.Rotation = value);

    public static TweenableQuaternion TweenableLocalRotationQuaternion(this Node3D node) =>
        new(() => node.Quaternion, value => node.Quaternion = value);

    public static TweenableRect2 TweenableGlobalRect(this Control control) =>
        new(control.GetGlobalRect, control.SetGlobalRect);
}
