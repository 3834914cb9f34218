// Replaces the ExTween tween library: the interface every tween implements.
namespace ExTween;

public partial interface ITween
{
    /// <summary>Advances the tween by dt seconds and returns the part of dt it did not use (all of it once done).</summary>
    float Update(float dt);

    bool IsDone();

    /// <summary>Puts the tween back to its start so it plays again from the next Update.</summary>
    void Reset();

    /// <summary>Finishes the tween at once, with every effect it would have had.</summary>
    void SkipToEnd();
}
