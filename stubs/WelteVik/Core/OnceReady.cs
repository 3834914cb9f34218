// Replaces the studio framework: a one-time "ready" flag; actions queued before it run when it becomes ready.
using System;
using System.Collections.Generic;

namespace WelteVikCore.Core;

public partial class OnceReady
{
    private readonly List<Action> _pending = new();

    public bool IsReady { get; private set; }

    /// <summary>Runs action now if already ready, otherwise when BecomeReady is called.</summary>
    public void WhenReady(Action action)
    {
        if (IsReady)
        {
            action();
            return;
        }

        _pending.Add(action);
    }

    /// <summary>Only the first call does anything.</summary>
    public void BecomeReady()
    {
        if (IsReady)
        {
            return;
        }

        IsReady = true;
        var pending = _pending.ToArray();
        _pending.Clear();
        foreach (var action in pending)
        {
            action();
        }
    }
}
