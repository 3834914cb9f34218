/*
 * Puts a bird into a circular soar of PathRadius around PathCenter. The pending-action factory
 * first enters a dive, then hands over to the soar, and a callback starts the soar animation.
 */
using BirdGame.Birds;
using BirdGame.Core;
using Godot;
using WelteVikCore.Core;

namespace BirdGame.BirdAi;

public struct BirdTravelThenSoarCommand : IBirdCommand
{
    public int Id;
    public int RandomSeed;
    public Vector3 PathCenter;
    public float PathRadius;
    public int GetBirdId() => this.Id;

    public NoiseBasedRng Random() => new(this.RandomSeed);
    
    public BirdCommandType CommandType() => BirdCommandType.TravelThenSoar;

    public void Execute(WorldState state)
    {
        // This will trigger the marionette to animate this bird.
        BirdMarionette marionette = state.BirdAiClient.GetBirdMarionette(this.Id);
        float radius = this.PathRadius;
        NoiseBasedRng random = Random();
        Vector3 center = this.PathCenter;
        marionette.PendingAction = (bird) =>
        {
            // The soar is built first so that the dive can be given the soar's desired position
            // along its curve and the soar as its next action.
            BirdActionSoar action = new(bird, center, radius);
            BirdActionDive diveAction = new(bird, () =>
            {
                // Start soar animation.
                bird.Visuals.AnimateSoar();
            }, action.GetDesiredPositionAlongCurve(), action);
            // The marionette receives the dive, so the dive runs first and the soar follows it.
            return diveAction;
        };
    }
}
