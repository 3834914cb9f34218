using System;
using System.Collections.Generic;

namespace BirdGame.Core;

/// <summary>
/// Decides whether the loading scrim shows. Anything loading sets a named flag (or bumps the
/// counter) and clears it when done; the scrim shows while any flag is set or the counter is above
/// zero. Showed and Hid fire only when that changes.
/// </summary>
public class LoadingStatus
{
    private readonly HashSet<string> _flags = new();
    private int _counter;
    private bool _isShowing;

    public event Action? Showed;
    public event Action? Hid;

    public bool ShouldShowLoadingScrim => _flags.Count > 0 || _counter > 0;

    /// <summary>
    /// Setting a flag that is already set changes nothing.
    /// </summary>
    public void AddLoadingScrimFlag(string flag)
    {
        _flags.Add(flag);
        Refresh();
    }

    /// <summary>
    /// Clearing a flag that is not set changes nothing.
    /// </summary>
    public void RemoveLoadingScrimFlag(string flag)
    {
        _flags.Remove(flag);
        Refresh();
    }

    public void IncrementLoadingScrim()
    {
        _counter++;
        Refresh();
    }

    /// <summary>
    /// The counter never goes below zero.
    /// </summary>
    public void DecrementLoadingScrim()
    {
        _counter = Math.Max(0, _counter - 1);
        Refresh();
    }

    public void FullClear()
    {
        _flags.Clear();
        _counter = 0;
        Refresh();
    }

    public string Status() =>
        $"Loading scrim {(ShouldShowLoadingScrim ? "shown" : "hidden")}, counter {_counter}, flags [{string.Join(", ", _flags)}]";

    private void Refresh()
    {
        if (ShouldShowLoadingScrim == _isShowing)
        {
            return;
        }

        _isShowing = ShouldShowLoadingScrim;
        if (_isShowing)
        {
            Showed?.Invoke();
        }
        else
        {
            Hid?.Invoke();
        }
    }
}
