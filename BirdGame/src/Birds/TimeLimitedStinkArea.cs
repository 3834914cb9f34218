/*
 * Each physics tick, this applies smell to every overlapping hangout, scaled by frame time, and
 * then counts down its lifetime, freeing itself once the lifetime drops below zero. Setup swaps
 * the child collision shape for a sphere of the given radius and sets the duration and rate, which
 * both stay at one until it is called.
 */
using System;
using WelteVikGodot.Core;
using BirdGame.Core;
using Godot;
using Godot.Collections;
using WelteVikCore.Core;
using Array = Godot.Collections.Array;

namespace BirdGame.Birds;

[GlobalClass]
public partial class TimeLimitedStinkArea : StinkArea
{
    private float _remainingDuration = 1f;
    private float _smellIncrementPerSecond = 1f;
    private readonly CachedNode<CollisionShape3D> _shape = new("CollisionShape3D");

    public override void _PhysicsProcess(double delta)
    {
        LocalClient.Print($"time-limited smell area: {_remainingDuration}");

        foreach (var hangout in HangoutsInArea())
        {
            // Multiplying by delta gives smell per second, so smell 2 at delta 0.016 adds 0.032
            // per tick.
            hangout.ApplyGoodSmell(_smellIncrementPerSecond * (float) delta);
        }
        _remainingDuration -= (float) delta;
        // Smell is applied before the countdown, so even a zero duration gets one tick.
        if(_remainingDuration < 0){
            QueueFree();
        }
    }

    /// <summary>
    /// To be called immediately after adding to scene tree.
    /// </summary>
    public void Setup(float radius, float duration, float smell)
    {
        _shape.Get(this).Shape = new SphereShape3D
        {
            Radius = radius
        };
        _remainingDuration = duration;
        _smellIncrementPerSecond = smell;
    }
}
