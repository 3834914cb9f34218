/*
 * Defines commands that act on one bird, picked by Id, when executed against a WorldState. The
 * delete command removes the bird through the BirdAiClient. Each travel command looks up its
 * target hangout by id, and if the lookup returns null it logs an error and returns without
 * touching the bird. Otherwise it sets the bird marionette's PendingAction to a factory that
 * builds a jump whose follow-up action runs at that hangout. The generator from Random() is
 * created once in Execute and captured by the factory, so every draw the command makes comes from
 * that one instance.
 */
using BirdGame.Birds;
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using System;

namespace BirdGame.BirdAi;

public struct BirdDeleteCommand : IBirdCommand
{
    public int Id;

    public int GetBirdId() => Id;
    /// <summary>
    /// Deleting needs no randomness, so this just returns a generator with the fixed seed 0.
    /// </summary>
    public NoiseBasedRng Random() => new NoiseBasedRng(0);
    public BirdCommandType CommandType() => BirdCommandType.Delete;

    public void Execute(WorldState state)
    {
        state.BirdAiClient.DeleteBird(Id);
    }
}

public struct BirdTravelThenAttachCommand : IBirdCommand
{
    public int Id;
    public int RandomSeed;
    public uint AttachPointId;

    public int GetBirdId() => Id;
    public NoiseBasedRng Random() => new NoiseBasedRng(Id);
    public BirdCommandType CommandType() => BirdCommandType.TravelThenAttach;

    public void Execute(WorldState state)
    {
        var birdMarionette = state.BirdAiClient.GetBirdMarionette(Id);
        var attachPoint = state.BirdAiClient.GetHangout<AttachPointHangout>(AttachPointId);
        if (attachPoint == null)
        {
            LocalClient.Error($"Tried to send bird {Id} to attach point {AttachPointId} but this client doesn't have that Attach Point");
            return;
        }

        var random = Random();
        // PendingAction stores a factory, not an action, so nothing is built until it is invoked
        // with a bird. The resulting chain is jump, then attach, then dance, with each action
        // handed its successor.
        birdMarionette.PendingAction = (bird) =>
        {
            var attachAction = new BirdActionAttach(bird, attachPoint, new BirdActionDance(bird, random));

            var jumpAction = new BirdActionJump(bird, attachPoint.WorldPosition, isMigrating: false, attachAction);
            // The jump re-reads the attach point's WorldPosition through this function, so it is
            // not tied to the position captured when the jump was constructed.
            jumpAction.SetDynamicTargetPosition(() => attachPoint.WorldPosition);

            return jumpAction;
        };
    }
}

public struct BirdTravelThenPeckCommand : IBirdCommand
{
    public int Id;
    public int RandomSeed;
    public uint TrunkId;

    public int GetBirdId() => Id;
    public NoiseBasedRng Random() => new NoiseBasedRng(RandomSeed);
    public BirdCommandType CommandType() => BirdCommandType.TravelThenPeck;

    public void Execute(WorldState state)
    {
        var birdMarionette = state.BirdAiClient.GetBirdMarionette(Id);
        var trunk = state.BirdAiClient.GetHangout<TrunkHangout>(TrunkId);
        if (trunk == null)
        {
            LocalClient.Error($"Attempted to send bird {Id} to trunk {TrunkId} but couldn't find trunk");
            return;
        }

        var random = Random();
        birdMarionette.PendingAction = (bird) =>
        {
            // The peck action is constructed with the same generator before the jump's landing
            // point is drawn from it below, so the order of these two lines affects which values
            // each one gets.
            var peckAction = new BirdActionPeck(bird, trunk, random);

            var jumpAction = new BirdActionJump(bird, trunk.GetRandomPoint(random).Value, isMigrating: false, peckAction);
            return jumpAction;
        };
    }
}

public struct BirdTravelThenWanderCommand : IBirdCommand
{
    public int Id;
    public int RandomSeed;
    public uint WanderZoneId;

    public int GetBirdId() => Id;
    public NoiseBasedRng Random() => new NoiseBasedRng(RandomSeed);
    public BirdCommandType CommandType() => BirdCommandType.TravelThenWander;

    public void Execute(WorldState state)
    {
        var birdMarionette = state.BirdAiClient.GetBirdMarionette(Id);
        var wanderZone = state.BirdAiClient.GetHangout<WanderZone>(WanderZoneId);
        if (wanderZone == null)
        {
            LocalClient.Error($"Attempted to send bird {Id} to wander zone {WanderZoneId} but couldn't find wander zone");
            return;
        }

        var random = Random();
        // The destination is drawn here in Execute, before the factory runs, and the lambda
        // captures it as a fixed value. The wander action later continues drawing from the same
        // generator.
        Vector3? destination = wanderZone.GetRandomPoint(random);
        if (destination == null)
        {
            LocalClient.Error($"{wanderZone} did not give us back a point, defaulting to zero");
            // A null point falls back to the world origin, so the bird still jumps somewhere
            // instead of aborting.
            destination = Vector3.Zero;
        }

        birdMarionette.PendingAction = (bird) =>
        {
            var wanderAction = new BirdActionWander(bird, wanderZone, random);

            var jumpAction = new BirdActionJump(bird, destination.Value, isMigrating: false, wanderAction);
            return jumpAction;
        };
    }
}
