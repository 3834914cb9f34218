// Replaces the ExTween tween library: tweens played side by side.
using System;
using System.Collections.Generic;

namespace ExTween;

public partial class MultiplexTween : ITween
{
    private readonly List<ITween> _items = new();

    public MultiplexTween Add(ITween tween)
    {
        _items.Add(tween);
        return this;
    }

    public float Update(float dt)
    {
        var leftover = dt;
        foreach (var item in _items.ToArray())
        {
            leftover = Math.Min(leftover, item.Update(dt));
        }

        return IsDone() ? leftover : 0;
    }

    public bool IsDone() => _items.TrueForAll(item => item.IsDone());

    public void Reset()
    {
        foreach (var item in _items)
        {
            item.Reset();
        }
    }

    public void SkipToEnd()
    {
        foreach (var item in _items.ToArray())
        {
            item.SkipToEnd();
        }
    }

    public void Clear()
    {
        _items.Clear();
    }

    public void UpdateAndClearIfDone(float dt)
    {
        Update(dt);
        if (IsDone())
        {
            Clear();
        }
    }
}
