using BirdGame.Core;
using WelteVikCore.Core;

namespace BirdGame.BirdAi;

/// <summary>
/// Makes a bird call after Delay seconds, without changing what it is doing. The call is picked
/// from RandomSeed, so every client plays the same one.
/// </summary>
public struct BirdTweetCommand : IBirdCommand
{
    public int Id;
    public int RandomSeed;
    public float Delay;

    public int GetBirdId() => this.Id;

    public NoiseBasedRng Random() => new(this.RandomSeed);

    public BirdCommandType CommandType() => BirdCommandType.Tweet;

    public void Execute(WorldState state)
    {
        // A bird this client has not instantiated yet has nobody to tweet; the tweet is dropped.
        var bird = state.BirdAiClient.GetBirdMarionette(this.Id).RealBird;
        if (bird is null)
        {
            return;
        }

        if (this.Delay > 0)
        {
            bird.TweetWithDelay(this.Random(), this.Delay);
        }
        else
        {
            bird.Tweet(this.Random());
        }
    }
}
