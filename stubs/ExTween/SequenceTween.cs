// Replaces the ExTween tween library: tweens played one after another.
using System.Collections.Generic;

namespace ExTween;

public partial class SequenceTween : ITween
{
    private readonly List<ITween> _items = new();
    private int _index;
    private bool _isLooping;

    public SequenceTween Add(ITween tween)
    {
        _items.Add(tween);
        return this;
    }

    public SequenceTween SetLooping(bool isLooping)
    {
        _isLooping = isLooping;
        return this;
    }

    public float Update(float dt)
    {
        while (true)
        {
            var dtAtPassStart = dt;
            while (_index < _items.Count)
            {
                dt = _items[_index].Update(dt);
                if (!_items[_index].IsDone())
                {
                    return 0;
                }

                _index++;
            }

            if (!_isLooping || _items.Count == 0)
            {
                return dt;
            }

            // A pass that took no time would loop forever; the next Update carries on.
            if (dt <= 0 || dt == dtAtPassStart)
            {
                return 0;
            }

            Reset();
        }
    }

    public bool IsDone() => !_isLooping && _index >= _items.Count;

    public void Reset()
    {
        foreach (var item in _items)
        {
            item.Reset();
        }

        _index = 0;
    }

    public void SkipToEnd()
    {
        for (; _index < _items.Count; _index++)
        {
            _items[_index].SkipToEnd();
        }
    }

    public void Clear()
    {
        _items.Clear();
        _index = 0;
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
