// Replaces the ExTween tween library: a tween that is done from the start.
namespace ExTween;

public partial class EmptyTween : ITween
{
    public float Update(float dt) => dt;

    public bool IsDone() => true;

    public void Reset()
    {
    }

    public void SkipToEnd()
    {
    }
}
