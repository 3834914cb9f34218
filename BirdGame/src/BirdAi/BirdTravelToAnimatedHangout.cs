using System;
using BirdGame.Birds;
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.BirdAi;

/// <summary>
/// Sends a bird to a point of an AnimatedHangout, then plays the hangout's animation there: hopping,
/// waddling, hovering, eating seeds, pecking, soaring, or the plain dance for anything else.
/// </summary>
public struct BirdTravelToAnimatedHangout : IBirdCommand
{
    /// <summary>
    /// A soaring bird circles the hangout's centre at least this far out.
    /// </summary>
    private const float MinimumSoarRadius = 5f;

    public int Id;
    public int RandomSeed;
    public uint HangoutId;

    public int GetBirdId() => this.Id;

    public NoiseBasedRng Random() => new(this.RandomSeed);

    public BirdCommandType CommandType() => BirdCommandType.TravelToAnimatedHangout;

    public void Execute(WorldState state)
    {
        var birdMarionette = state.BirdAiClient.GetBirdMarionette(this.Id);
        var hangout = state.BirdAiClient.GetHangout<AnimatedHangout>(this.HangoutId);
        if (hangout == null)
        {
            LocalClient.Error($"Attempted to send bird {this.Id} to animated hangout {this.HangoutId} but couldn't find it");
            return;
        }

        var random = this.Random();
        // Drawn now, before the factory runs, so every client gets the same destination from the
        // seed.
        var destination = hangout.GetRandomPointOrDefault(random, hangout.CanonicalPosition);

        birdMarionette.PendingAction = bird =>
        {
            if (IsSoaring(hangout))
            {
                var radius = Math.Max(destination.DistanceTo(hangout.CanonicalPosition), MinimumSoarRadius);
                var soar = new BirdActionSoar(bird, hangout.CanonicalPosition, radius);
                return new BirdActionDive(bird, () => bird.Visuals.AnimateSoar(), soar.GetDesiredPositionAlongCurve(), soar);
            }

            return new BirdActionJump(bird, destination, false, MakeHangoutAction(bird, hangout, random));
        };
    }

    private static bool IsSoaring(AnimatedHangout hangout) =>
        hangout.HangoutAnimation is BirdHangoutAnimation.FlySoarAlongPath;

    private static BirdAction MakeHangoutAction(Bird bird, AnimatedHangout hangout, NoiseBasedRng random)
    {
        // Seed patches are eaten from whatever animation they were made with.
        if (hangout is SeedHangout)
        {
            return new BirdActionGroundEatSeeds(bird, hangout, random);
        }

        return hangout.HangoutAnimation switch
        {
            BirdHangoutAnimation.Hop => new BirdActionGroundHop(bird, hangout, random),
            BirdHangoutAnimation.Waddle or BirdHangoutAnimation.Swim or BirdHangoutAnimation.WalkAlongEdgeOfWater =>
                new BirdActionGroundWaddle(bird, hangout, random),
            BirdHangoutAnimation.Hover => new BirdActionHummingbirdHover(bird, hangout, random),
            BirdHangoutAnimation.EatSeeds => new BirdActionGroundEatSeeds(bird, hangout, random),
            BirdHangoutAnimation.PeckWood => new BirdActionPeck(bird, hangout, random),
            _ => new BirdActionDance(bird, random)
        };
    }
}
