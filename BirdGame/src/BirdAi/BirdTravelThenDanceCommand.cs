/*
 * Sends a bird to Destination and then makes it dance. Execute gives the bird's marionette a
 * factory that builds a jump chained to a dance action.
 */
using BirdGame.Birds;
using BirdGame.Core;
using Godot;
using WelteVikCore.Core;

namespace BirdGame.BirdAi;

public struct BirdTravelThenDanceCommand : IBirdCommand
{
    public int Id;
    public Vector3 Destination;
    public int RandomSeed;
    public int GetBirdId() => this.Id;

    public NoiseBasedRng Random() => new(this.RandomSeed);
    
    public BirdCommandType CommandType() => BirdCommandType.TravelThenDance;

    public void Execute(WorldState state)
    {
        // This will trigger the marionette to animate this bird.
        BirdMarionette marionette = state.BirdAiClient.GetBirdMarionette(this.Id);
        Vector3 destination = this.Destination;
        // The generator is seeded from RandomSeed and built outside the lambda, because the lambda
        // cannot capture this. The dance receives this instance.
        NoiseBasedRng random = this.Random();
        marionette.PendingAction = (bird) => new BirdActionJump(bird, destination, false, new BirdActionDance(bird, random));
    }
}
