// Replaces the ExTween tween library: tweens played one after another.
using System.Collections.Generic;

namespace ExTween;

public partial class SequenceTween : ITween
{
    private readonly List<ITween> _items = new();
    private int _index;
    private bool _isLooping;
    private int _generation;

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
        // A callback may clear or reset this sequence while it runs; the update then stops there.
        var generation = _generation;
        while (true)
        {
            if (_isLooping && _items.Count > 0 && _index >= _items.Count)
            {
                Reset();
                generation = _generation;
            }

            var dtAtPassStart = dt;
            while (_index < _items.Count)
            {
                var item = _items[_index];
                dt = item.Update(dt);
                if (generation != _generation || !item.IsDone())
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
        _generation++;
    }

    public void SkipToEnd()
    {
        var generation = _generation;
        while (_index < _items.Count)
        {
            _items[_index].SkipToEnd();
            if (generation != _generation)
            {
                return;
            }

            _index++;
        }
    }

    public void Clear()
    {
        _items.Clear();
        _index = 0;
        _generation++;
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
