/*
 * Keeps the world's registries used by bird AI: bird marionettes keyed by int id, hangouts keyed
 * by uint id, biome zones, and one warp point per biome. Biome association runs both ways, so the
 * order in which zones and hangouts register does not matter. When a hangout is added it is
 * checked against known zones, and when a zone is added it is checked against known hangouts. Many
 * other members only raise events, passing spawn, sound, particle, decal and command requests to
 * whatever subscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGame.BirdAi;
using BirdGame.Birds;
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public class BirdAiClient
{
    public event Action<BirdSpecies, Vector3, int, bool> ClientSpawnBirdRequested;

    public IEnumerable<Bird> AllInstantiatedBirds(bool includeMigratingBirds = true)
    {
        foreach (var birdMarionette in _idToBird.Values)
        {
            // Marionettes without a valid real bird are skipped. Migrating birds are skipped too
            // when includeMigratingBirds is false.
            if (birdMarionette.RealBird.IsValid())
            {
                if (includeMigratingBirds || !birdMarionette.RealBird.IsMigrating)
                {
                    yield return birdMarionette.RealBird;
                }
            }
        }
    }

    public void RequestClientToSpawnBird(BirdSpecies birdResource, Vector3 spawnPosition, int id, bool isShiny)
    {
        ClientSpawnBirdRequested?.Invoke(birdResource, spawnPosition, id, isShiny);
    }

    public event Action<int, Bird> BirdRegistered;

    public void RegisterBird(int id, Bird bird)
    {
        // The marionette is created on demand if this id has none yet, so an id does not need to
        // exist before its bird registers.
        GetBirdMarionette(id).RegisterRealBird(bird);
        BirdRegistered?.Invoke(id, bird);
    }

    public event Action<int> BirdUnregistered;
    
    private readonly HashSet<BiomeZone> _biomeZones = new();

    private readonly Dictionary<int, BirdMarionette> _idToBird = new();
    private readonly Dictionary<uint, Hangout> _idToHangout = new();

    public BirdMarionette GetBirdMarionette(int id)
    {
        // An unknown id gets a fresh marionette stored under that id, so lookups never return null
        // but do grow the dictionary.
        if (!_idToBird.ContainsKey(id))
        {
            _idToBird[id] = new BirdMarionette();
        }

        return _idToBird[id];
    }

    public IEnumerable<int> AllBirdIds()
    {
        return _idToBird.Keys;
    }

    public void RemoveBird(int id)
    {
        // Removing an unknown id still raises BirdUnregistered.
        _idToBird.Remove(id);
        BirdUnregistered?.Invoke(id);
    }

    public void AddHangout(Hangout hangout)
    {
        // A second hangout with an existing id is rejected and logged, and it gets no biome
        // associations.
        if (_idToHangout.TryAdd(hangout.Id, hangout))
        {
            AssignToExistingBiomes(hangout);
        }
        else
        {
            LocalClient.Error($"Skipping add for {hangout.GetType().Name} as {hangout.Id}, this causes a hash collision!");
        }
    }

    public void RemoveHangout(uint id)
    {
        _idToHangout.Remove(id);
    }

    public Hangout GetHangout(uint id)
    {
        return _idToHangout.GetValueOrDefault(id);
    }

    public T GetHangout<T>(uint id) where T : Hangout
    {
        return _idToHangout.GetValueOrDefault(id) as T;
    }

    public IEnumerable<uint> AllAttachPointIds()
    {
        return AllHangouts().Where(a => a is AttachPointHangout).Select(a => a.Id);
    }

    private void AssignToExistingBiomes(Hangout hangout)
    {
        foreach (var biomeZone in _biomeZones)
        {
            // Zones without a biome are skipped; a hangout inside overlapping zones gets an
            // association for each of them.
            if (biomeZone.Biome != null && biomeZone.ContainsPoint(hangout.CanonicalPosition))
            {
                hangout.AddBiomeAssociation(biomeZone.Biome);
            }
        }
    }

    /// <summary>
    /// Returns the biome UIDs of all biome zones that contain this point.
    /// </summary>
    public IEnumerable<BiomeEnum> GetBiomesOfPoint(Vector3 point)
    {
        foreach (var biomeZone in _biomeZones)
        {
            if (biomeZone.Biome != null && biomeZone.ContainsPoint(point))
            {
                // Each containing zone yields its biome, so two zones of the same biome give that
                // biome twice.
                yield return biomeZone.Biome.UidAsEnum();
            }
        }
    }

    public IEnumerable<uint> AllWanderZoneIds()
    {
        return AllHangouts().Where(a => a is WanderZone).Select(a => a.Id);
    }

    public IEnumerable<uint> AllPerchBranchIds()
    {
        return AllHangouts().Where(a => a is PerchBranch).Select(a => a.Id);
    }

    public void AddBiomeZone(BiomeZone biomeZone)
    {
        _biomeZones.Add(biomeZone);

        // The zone stays registered even without a biome. Only zones with one associate the
        // hangouts whose canonical position lies inside.
        if (biomeZone.Biome != null)
        {
            foreach (var hangout in AllHangouts())
            {
                if (biomeZone.ContainsPoint(hangout.CanonicalPosition))
                {
                    hangout.AddBiomeAssociation(biomeZone.Biome);
                }
            }
        }
    }

    public void RemoveBiomeZone(BiomeZone biomeZone)
    {
        _biomeZones.Remove(biomeZone);
    }

    public IEnumerable<Hangout> AllHangouts()
    {
        foreach (var hangout in _idToHangout.Values)
        {
            if (hangout != null)
            {
                yield return hangout;
            }
        }
    }

    public Hangout GetRandomHangoutForSpeciesSlow(BirdSpecies birdResource, WorldState state, bool allowWildcards)
    {
        // Scans every hangout, dropping full ones and those incompatible with the species, and
        // passes the wildcard flag on to the compatibility check. Returns the default of
        // GetRandomElementOrDefault when none remain.
        var compatibleHangouts = AllHangouts()
            .Where(a => !a.IsFull(state))
            .Where(a => a.IsCompatibleWithBird(birdResource, allowWildcards))
            .ToList();
        return Global.CleanRandom.GetRandomElementOrDefault(compatibleHangouts);
    }

    public bool IsHangoutValid(Hangout currentHangout)
    {
        // Virtual hangouts count as valid without a lookup; any other hangout is valid only while
        // its id is registered here.
        if(currentHangout is VirtualHangout)
        {
            return true;
        }

        return _idToHangout.ContainsKey(currentHangout.Id);
    }

    public void DeleteBird(int id)
    {
        // Going through GetBirdMarionette means an unknown id first gets a new marionette, which
        // is deleted and removed straight away.
        var marionette = GetBirdMarionette(id);
        marionette.Delete();
        RemoveBird(id);
    }

    public event Action<WorldCommandType, byte[]> ClientCommandPacketRequested; 
    public void ClientRequestCommand<T>(T worldCommand) where T : unmanaged, IWorldCommand
    {
        // The unmanaged command struct is turned into raw bytes and sent with its command type, so
        // subscribers receive the type alongside the payload.
        var bytes = ByteMarshaller.ToBytes(worldCommand);
        ClientCommandPacketRequested?.Invoke(worldCommand.CommandType(), bytes);
    }

    public event Action<Vector3, float, float> PutTimeLimitedSmellAreaRequested; 
    public void HostPutTimeLimitedSmellArea(Vector3 position, float radius, float duration)
    {
        PutTimeLimitedSmellAreaRequested?.Invoke(position, radius, duration);
    }

    public event Action<Vector3, BirdSpecies, int, int> SpawnWhistleSoundPlayerRequested;
    public void SpawnWhistleSoundPlayer(Vector3 position, BirdSpecies species, int randomSeed, int playerId)
    {
        SpawnWhistleSoundPlayerRequested?.Invoke(position, species, randomSeed, playerId);
    }
    
    public event Action<Vector3, string> SpawnOneOffSoundPlayerRequested;
    public void SpawnOneOffSoundPlayer(Vector3 position, string soundPath)
    {
        SpawnOneOffSoundPlayerRequested?.Invoke(position, soundPath);
    }

    public event Action<Vector3, Color, int> SpawnPlayerParticlesRequested; 
    public void SpawnPlayerParticles(Vector3 position, Color color, int playerId)
    {
        SpawnPlayerParticlesRequested?.Invoke(position, color, playerId);
    }

    public event Action<SeedType, int, int, Vector3, Vector3> SpawnDecalRequested; 
    public void SpawnDecal(SeedType seedType, int playerId, int instanceId, Vector3 normal, Vector3 position)
    {
        SpawnDecalRequested?.Invoke(seedType, playerId, instanceId, normal, position);
    }

    public event Action<Bird, BirdAction> BirdStartedAction;
    public void InvokeBirdStartedAction(Bird bird, BirdAction action)
    {
        BirdStartedAction?.Invoke(bird, action);
    }

    readonly Dictionary<BiomeEnum, PositionAndFacingDirection> _warpPoints = new();

    public void SetWarpPoint(BiomeEnum biome, PositionAndFacingDirection position)
    {
        // There is one warp point per biome; setting it again replaces the previous one.
        _warpPoints[biome] = position;
    }

    public PositionAndFacingDirection? GetWarpPointOfBiome(BiomeEnum biome)
    {
        if (_warpPoints.TryGetValue(biome, out var position))
        {
            return position;
        }

        // Null when no warp point has been set for the biome.
        return null;
    }
}
