/*
 * Tracks which hangouts currently overlap this area by adding or removing them as hangout areas
 * enter and exit, and exposes that set to subclasses. Since _Ready is sealed, subclasses do their
 * startup in _Ready2, which runs after the signals are connected.
 */
using System.Collections.Generic;
using WelteVikGodot.Core;
using BirdGame.Birds;
using Godot;

namespace BirdGame.Birds;

[GlobalClass]
public abstract partial class StinkArea : Area3D
{
    
    /// <summary>
    /// Being a set, a hangout that enters twice is held once, and a single exit removes it.
    /// </summary>
    private readonly HashSet<Hangout> _hangoutsInArea = [];

    public IEnumerable<Hangout> HangoutsInArea() => _hangoutsInArea;
    
    public sealed override void _Ready()
    {
        AreaEntered += OnAreaEntered;
        AreaExited += OnAreaExited;
        _Ready2();
    }

    public virtual void _Ready2()
    {
    }

    private void OnAreaEntered(Area3D area)
    {
        // Areas that are not hangout areas, or that have no hangout yet, are ignored.
        if (area is HangoutArea { Hangout: not null } hangoutArea)
        {
            _hangoutsInArea.Add(hangoutArea.Hangout);
        }
    }

    private void OnAreaExited(Area3D area)
    {
        if (area is HangoutArea { Hangout: not null } hangoutArea)
        {
            _hangoutsInArea.Remove(hangoutArea.Hangout);
        }
    }
}
