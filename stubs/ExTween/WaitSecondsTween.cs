// Replaces the ExTween tween library: a tween that only lets time pass.
namespace ExTween;

public partial class WaitSecondsTween : ITween
{
    private readonly float _duration;
    private float _elapsed;

    public WaitSecondsTween(float duration)
    {
        _duration = duration;
    }

    public float Update(float dt)
    {
        var remaining = _duration - _elapsed;
        if (dt < remaining)
        {
            _elapsed += dt;
            return 0;
        }

        _elapsed = _duration;
        return dt - remaining;
    }

    public bool IsDone() => _elapsed >= _duration;

    public void Reset()
    {
        _elapsed = 0;
    }

    public void SkipToEnd()
    {
        _elapsed = _duration;
    }
}
