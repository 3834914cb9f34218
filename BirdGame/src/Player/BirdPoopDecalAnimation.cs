/*
 * Animates a decal each frame: it slides down from StartingHeight while stretching vertically,
 * then waits, fades its alpha to zero and queues itself for freeing. One elapsed-time counter
 * drives both phases, so StartingHeight should be set before the first frame.
 */
using ExTween;
using Godot;
using WelteVikGodot.Core;
using System;

namespace BirdGame.Player;

public partial class BirdPoopDecalAnimation : Node3D
{
    [Export] float _flyInDuration = 0.25f;
    [Export] float _slideDownDistance = 0.35f;
    [Export] float _fadeOutWaitTime = 8f;
    [Export] float _fadeOutDuration = 0.25f;

    private readonly CachedNode<Sprite3D> _sprite = new("Sprite");
    private float _totalTime = 0f;
    public float StartingHeight { get; set; }

    public override void _Process(double delta)
    {
        var floatDelta = (float)delta;
        _totalTime += floatDelta;

        var floatDestination = StartingHeight - _slideDownDistance;
        // Clamped input runs 0 to 1 over the fly-in; at 0.125s of 0.25s it is 0.5 before easing.
        var tweenedFactor = Ease.CubicFastSlow(Clamp01(_totalTime / _flyInDuration));
        var floatHeight = float.Lerp(StartingHeight, floatDestination, tweenedFactor);

        // Negative until the wait ends, keeping opacity at 1; with defaults, 8.125s gives 0.5.
        var normalizedAlphaTime = (_totalTime - _fadeOutWaitTime) / _fadeOutDuration;
        var opacity = 1 - Clamp01(normalizedAlphaTime);
        _sprite.Get(this).Modulate = _sprite.Get(this).Modulate with { A = opacity };

        Position = new Vector3(0, floatHeight, 0);
        Scale = new Vector3(1, 1 + (tweenedFactor / 2), 1);

        if (opacity <= 0)
        {
            QueueFree();
        }
    }

    private static float Clamp01(float scaledTime)
    {
        return Math.Clamp(scaledTime, 0, 1);
    }
}
