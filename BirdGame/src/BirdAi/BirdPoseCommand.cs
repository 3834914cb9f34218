/*
 * Turns an existing bird to face a given direction at once, rather than queueing a pending action
 * on its marionette.
 */
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVikCore.Core;

namespace BirdGame.BirdAi;

public struct BirdPoseCommand : IBirdCommand
{
    public int Id;
    public BirdDirection Direction;
    public int RandomSeed;
    public int GetBirdId() => this.Id;

    public NoiseBasedRng Random() => new(this.RandomSeed);
    
    public BirdCommandType CommandType() => BirdCommandType.Pose;

    public void Execute(WorldState state)
    {
        BirdMarionette marionette = state.BirdAiClient.GetBirdMarionette(this.Id);
        // If the marionette has no real bird attached, the command does nothing.
        if (marionette.RealBird is not null)
        {
            marionette.RealBird.Visuals.SetDirection(this.Direction);
        }
    }
}
