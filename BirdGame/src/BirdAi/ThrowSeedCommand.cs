using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.BirdAi;

/// <summary>
/// A player threw a handful of seeds. The host follows the throw's arc until it hits the ground
/// and spreads a seed patch there, which every peer then spawns.
/// </summary>
public struct ThrowSeedCommand : IWorldCommand
{
    /// <summary>
    /// Same pull as ProjectileController, in units per second squared.
    /// </summary>
    private const float Gravity = 12f;
    private const float ThrowSpeed = 10f;
    private const float StepSeconds = 1f / 30f;
    /// <summary>
    /// A throw that hits nothing in this time has fallen out of the world.
    /// </summary>
    private const float MaxFlightSeconds = 4f;
    /// <summary>
    /// How far, in radians, a throw may stray from where the player looked.
    /// </summary>
    private const float Spread = 0.05f;

    public Vector3 Position;
    public int RandomSeed;
    public Vector3 Direction;
    public uint SeedTypeId;
    public int PlayerId;

    public WorldCommandType CommandType() => WorldCommandType.ThrowBirdSeed;

    public bool ShouldExecuteForEveryone() => false;

    public NoiseBasedRng Random() => new(RandomSeed);

    public void Execute(WorldState state)
    {
        var seedType = ConfigServer.Instance.GetInstance<SeedType>(SeedTypeId);
        if (seedType == null)
        {
            LocalClient.Error($"Player {PlayerId} threw unknown seed type {SeedTypeId}");
            return;
        }

        var random = Random();
        var direction = Direction.Normalized()
            .Rotated(Vector3.Up, random.NextFloat(-Spread, Spread))
            .Rotated(Vector3.Right, random.NextFloat(-Spread, Spread));
        var velocity = direction * ThrowSpeed;
        var position = Position;

        // Explicit Euler steps, each tested with a ray along the segment it covers.
        for (var time = 0f; time < MaxFlightSeconds; time += StepSeconds)
        {
            var step = velocity * StepSeconds;
            var hit = state.RaycastWithWorldPlayerBlockers(position, step);
            if (hit != null)
            {
                // The decal faces into the surface it landed on.
                state.BirdAiClient.SpawnDecal(seedType, PlayerId, state.BirdAiServer.NextProjectileId(),
                    -hit.Value.Normal, hit.Value.Position);
                return;
            }

            position += step;
            velocity += Vector3.Down * Gravity * StepSeconds;
        }

        LocalClient.Print($"Seeds thrown by player {PlayerId} landed nowhere");
    }
}
