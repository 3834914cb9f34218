/*
 * Host-side bird AI coordinator that keeps one BirdBrainHost per bird id, hands out increasing
 * bird and projectile ids, and turns commands into byte payloads raised through two events for
 * whichever network layer subscribes. Start fills a per-biome hangout cache from the client's
 * hangouts. Each Update, while bird AI is enabled, may request one spawn under the population cap,
 * then ticks every brain and every hangout's smell. Received commands come back in through
 * ClientReceiveBirdCommand, which runs them against the world state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Core;

using BirdGame.Birds;
using BirdGame.Core;
using BirdGameData.Core;

namespace BirdGame.BirdAi;

public class BirdAiServer {
  /// <summary>
  /// Brains keyed by bird id; MakeBirdBrain adds entries and RemoveBirdBrain drops them.
  /// </summary>
  private readonly Dictionary<int, BirdBrainHost> _birdBrains = new();

  /// <summary>
  /// Keep a cache of hangouts per biome to reduce the number of checks per piece of bird AI.
  /// </summary>
  private readonly Dictionary<Biome, HashSet<Hangout>> _hangoutCache = new();

  private readonly ShinyPicker _shinyPicker = new();

  private int _hostBirdNumberIndex = 0;
  private int _projectileIndex = 0;

  public Vector3Provider RandomSpawnPositionProvider { get; } = new();

  public event Action<BirdCommandType, byte[]>? BroadcastCommandPacketRequested;

  public event Action<long, BirdCommandType, byte[]>? SendCommandPacketToPeerRequested;

  /// <summary>
  /// Post-increment, so the first id is 0, then 1, 2 and so on, counted per server instance.
  /// </summary>
  public int NextBirdId() => _hostBirdNumberIndex++;

  public int NextProjectileId() => _projectileIndex++;

  public BirdBrainHost? GetBirdBrain(int birdId) => _birdBrains.GetValueOrDefault(birdId);

  /// <summary>
  /// The type tag is sent beside the bytes because UnmarshallBirdCommand switches on it to pick the
  /// struct type; nothing is sent when no handler is attached.
  /// </summary>
  public void HostBroadcastCommand<T>(T birdCommand) where T : unmanaged, IBirdCommand {
    byte[] bytes = ByteMarshaller.ToBytes(birdCommand);
    BroadcastCommandPacketRequested?.Invoke(birdCommand.CommandType(), bytes);
  }

  public void HostSendCommandToPeer<T>(long peerId, T birdCommand) where T : unmanaged, IBirdCommand {
    byte[] bytes = ByteMarshaller.ToBytes(birdCommand);
    SendCommandPacketToPeerRequested?.Invoke(peerId, birdCommand.CommandType(), bytes);
  }

  public void ClientReceiveBirdCommand(IBirdCommand birdCommand, WorldState state) {
    // Spawn is kept out of the marionette lookup, which runs before Execute; every other command
    // is stored as that bird's MostRecentCommand first.
    if (birdCommand is not BirdSpawnCommand) {
      state.BirdAiClient.GetBirdMarionette(birdCommand.GetBirdId()).MostRecentCommand = birdCommand;
    }
    birdCommand.Execute(state);
  }

  public void Start(WorldState state) {
    // Only logged: hangouts with no specific biome match every biome through the wildcard check
    // below.
    int leftoverHangoutCount = state.BirdAiClient
        .AllHangouts()
        .Count(a => !a.HasSpecificBiome());
    LocalClient.Print($"{leftoverHangoutCount} hangouts are unclaimed (which means they belong to all biomes)");

    foreach (Biome biome in ConfigServer.Instance.GetAllInstancesOfType<Biome>()) {
      // TryAdd keeps an existing set if Start runs again, and the HashSet ignores hangouts already
      // added.
      _hangoutCache.TryAdd(biome, new HashSet<Hangout>());
      foreach (Hangout hangout in state.BirdAiClient
          .AllHangouts()
          .Where(a => a.IsAssociatedWithBiome(biome, allowWildcard: true))) {
        _hangoutCache[biome].Add(hangout);
      }

      LocalClient.Print($"{biome.UidAsEnum()} has {_hangoutCache[biome].Count} locations");
    }
  }

  public void Update(WorldState state, float dt) {
    if (!state.Debug.IsBirdAIEnabled) return;

    // The shiny timer only advances while bird AI is enabled, because of the early return above.
    _shinyPicker.Update(dt);

    // At most one spawn is requested per update, so with 3 birds and a cap of 10 it takes at least
    // 7 updates to reach the cap.
    if (state.Debug.AutoSpawnEnabled &&
        state.BirdAiClient.AllInstantiatedBirds().Count() < state.Debug.BirdPopulationCap) {
      if (_shinyPicker.ShouldNextBirdBeShiny()) {
        state.HostSpawnNextShiny();
      }
      else {
        state.HostSpawnRandomBird();
      }
    }

    foreach (BirdBrainHost birdBrain in _birdBrains.Values) {
      birdBrain.Update(dt);
    }

    foreach (Hangout hangout in state.BirdAiClient.AllHangouts()) {
      hangout.UpdateSmell(dt);
    }
  }

  public void MakeBirdBrain(WorldState state, int id, Bird bird) {
    BirdBrainHost brain = new(state, bird, id);
    // Registered before Start, so a bird that finds no hangout and migrates at once is known to
    // HostMigrateBird, which tells the spawn bag it left.
    _birdBrains[id] = brain;
    brain.Start();
  }

  public void RemoveBirdBrain(int id) {
    // An unknown id throws from the indexer; OnDestroy runs before the entry is removed.
    _birdBrains[id].OnDestroy();
    _birdBrains.Remove(id);
  }

  public IEnumerable<BirdBrainHost> AllBirdBrains() => _birdBrains.Values;
}
