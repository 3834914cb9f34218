/*
 * Handles a player blowing a whistle for a bird species. It looks up the species and spawns the
 * whistle sound. Then the nearest non-migrating instantiated bird of that species is made to tweet
 * for the length of a chosen tweet clip. If no such bird exists, or it has no id, the host spawns
 * a new normal bird of the species instead. Only the issuing side runs the command.
 */
using Godot;
using BirdGame.Core;
using WelteVik.Generated;
using WelteVikCore.Core;
using BirdGameData.Core;
using BirdGame.Birds;
using WelteVikCore.Configuration;

namespace BirdGame.BirdAi;
public struct BlowWhistleCommand : IWorldCommand
{
    public Vector3 GlobalPosition;
    public uint SpeciesId;
    /// <summary>
    /// Every call to Random() starts a new generator from this seed, so each caller gets the same
    /// sequence.
    /// </summary>
    public int RandomSeed;
    public int PlayerId;

    public WorldCommandType CommandType()
    {
        return WorldCommandType.BlowWhistle;
    }
    public void Execute(WorldState state)
    {
        var birdSpecies = ConfigServer.Instance.GetInstance<BirdSpecies>(SpeciesId);

        // An unknown species id ends the command with no sound and no spawn.
        if (birdSpecies is null)
            return;

        state.BirdAiClient.SpawnWhistleSoundPlayer(GlobalPosition, birdSpecies, Random().NextInt(), PlayerId);

        var audioStream = birdSpecies.GetTweet(Random());

        var maybeBird = GetRelevantBirdIfApplicable(state, false);
        if (!(maybeBird is null) && maybeBird.BirdId.HasValue)
        {
            // The tweet duration is the clip length in seconds, or 0 when no clip was returned.
            state.HostTweetBird(maybeBird.BirdId.Value, (float)(audioStream?.GetLength()).GetValueOrDefault());
        }
        else
        {
            state.HostSpawnSpecificBird(birdSpecies.UidAsEnum(), null, ShinyModifier.GuaranteeNormal);
        }
    }

    public NoiseBasedRng Random()
    {
        return new NoiseBasedRng(RandomSeed);
    }

    public bool ShouldExecuteForEveryone()
    {
        return false;
    }

    /// <summary>
    /// Linear scan for the closest bird of SpeciesId. The first match sets the starting distance,
    /// and ties keep the bird found first.
    /// </summary>
    private Bird? GetRelevantBirdIfApplicable(WorldState state, bool includeMigratingBirds)
    {
        Bird? targetBird = null;
        float smallestDistance = 0;
        foreach (var bird in state.BirdAiClient.AllInstantiatedBirds(includeMigratingBirds))
        {
            bool useThisBird = bird.Resource.Uid() == SpeciesId;

            if (useThisBird)
            {
                if (targetBird is null)
                {
                    targetBird = bird;
                    smallestDistance = bird.GlobalPosition.DistanceTo(GlobalPosition);
                }
                else
                {
                    float newDistance = bird.GlobalPosition.DistanceTo(GlobalPosition);
                    if (newDistance < smallestDistance)
                    {
                        targetBird = bird;
                        smallestDistance = newDistance;
                    }
                }
            }
        }

        return targetBird;
    }
}
