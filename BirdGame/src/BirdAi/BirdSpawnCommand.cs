/*
 * Asks the bird AI client to create a bird of a given species at Position, using the command's id
 * and shiny flag.
 */
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.BirdAi;

public struct BirdSpawnCommand : IBirdCommand
{
    public int Id;
    public int RandomSeed;
    public BirdSpeciesEnum ResourceUid;
    public bool IsShiny;
    public Vector3 Position;
    public int GetBirdId() => this.Id;

    public NoiseBasedRng Random() => new(this.RandomSeed);
    
    public BirdCommandType CommandType() => BirdCommandType.Spawn;

    public void Execute(WorldState state)
    {
        // Read resolves the species enum to its data. A null result logs an error and returns
        // before anything is requested from the client.
        BirdSpecies? species = this.ResourceUid.Read();
        if (species is null)
        {
            LocalClient.Error($"Could not spawn bird with Uid {this.ResourceUid}, no matching bird found");
            return;
        }
        state.BirdAiClient.RequestClientToSpawnBird(species, this.Position, this.Id, this.IsShiny);
    }
}
