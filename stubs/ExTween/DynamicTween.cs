// Replaces the ExTween tween library: a tween built by a function when it is first reached.
using System;

namespace ExTween;

public partial class DynamicTween : ITween
{
    private readonly Func<ITween> _build;
    private ITween _tween;

    public DynamicTween(Func<ITween> build)
    {
        _build = build;
    }

    private ITween Built() => _tween ??= _build();

    public float Update(float dt) => Built().Update(dt);

    public bool IsDone() => _tween != null && _tween.IsDone();

    /// <summary>Drops the built tween, so the function builds a new one when the tween is reached again.</summary>
    public void Reset()
    {
        _tween = null;
    }

    public void SkipToEnd() => Built().SkipToEnd();
}
