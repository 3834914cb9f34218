/*
 * Makes a bird fly to Destination and then leave the world. Execute gives the bird's marionette a
 * factory that builds a jump to that point, chained to a callback that deletes the marionette and
 * removes the bird id from the AI client.
 */
using BirdGame.Birds;
using BirdGame.Core;
using Godot;
using WelteVikCore.Core;

namespace BirdGame.BirdAi;

public struct BirdMigrateCommand : IBirdCommand
{
    public int Id;
    public Vector3 Destination;
    public int RandomSeed;
    public int GetBirdId() => this.Id;

    public NoiseBasedRng Random() => new(this.RandomSeed);
    
    public BirdCommandType CommandType() => BirdCommandType.Migrate;

    public void Execute(WorldState state)
    {
        // This will trigger the marionette to animate this bird.
        BirdMarionette marionette = state.BirdAiClient.GetBirdMarionette(this.Id);
        // The fields are copied to locals because a lambda inside a struct's instance method
        // cannot capture this.
        Vector3 destination = this.Destination;
        int id = this.Id;
        marionette.PendingAction = (bird) => new BirdActionJump(bird, destination, true, new BirdActionRunCallback(bird, () =>
        {
            // Hide bird when departing out of view.
            marionette.Delete();
            state.BirdAiClient.RemoveBird(id);
        }));
    }
}
