/*
 * Counts down a random cooldown, fed frame time by Update, and reports true once it drops below
 * zero, drawing a fresh cooldown at that moment.
 */
using WelteVikCore.Core;

namespace BirdGame.Core;

public class ShinyPicker
{
    private float _cooldownSeconds;
    private readonly NoiseBasedRng _random = new(Global.CleanRandom.NextInt());

    public ShinyPicker()
    {
        _cooldownSeconds = GetNewCooldown();
    }

    public void Update(float dt)
    {
        _cooldownSeconds -= dt;
    }

    /// <summary>
    ///     Will also set the cooldown.
    /// </summary>
    public bool ShouldNextBirdBeShiny()
    {
        var result = _cooldownSeconds < 0;
        if (result)
        {
            _cooldownSeconds = GetNewCooldown();
        }

        return result;
    }

    private float GetNewCooldown()
    {
        var minutes = _random.NextInt(5, 9);
        var seconds = _random.NextInt(0, 59);
        // For example, 6 minutes and 30 seconds give 390 seconds.
        return minutes * 60f + seconds;
    }
}
