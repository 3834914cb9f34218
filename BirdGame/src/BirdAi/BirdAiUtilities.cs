/*
 * Turns a command type tag and its byte payload back into the matching unmanaged command struct,
 * reversing the marshalling done on the host. Each switch arm picks one struct type for
 * ByteMarshaller.FromBytes and returns it through the command interface. A tag with no arm throws
 * rather than returning null.
 */
using System;

using WelteVikCore.Core;

namespace BirdGame.BirdAi;

public static class BirdAiUtilities {
  /// <summary>
  /// A new BirdCommandType needs an arm here or receiving it throws; the bytes must have been
  /// produced from that same struct type.
  /// </summary>
  public static IBirdCommand UnmarshallBirdCommand(BirdCommandType commandType, byte[] bytes) => commandType switch {
    BirdCommandType.TravelThenDance => ByteMarshaller.FromBytes<BirdTravelThenDanceCommand>(bytes),
    BirdCommandType.TravelThenSoar => ByteMarshaller.FromBytes<BirdTravelThenSoarCommand>(bytes),
    BirdCommandType.TravelThenAttach => ByteMarshaller.FromBytes<BirdTravelThenAttachCommand>(bytes),
    BirdCommandType.TravelThenWander => ByteMarshaller.FromBytes<BirdTravelThenWanderCommand>(bytes),
    BirdCommandType.Tweet => ByteMarshaller.FromBytes<BirdTweetCommand>(bytes),
    BirdCommandType.Migrate => ByteMarshaller.FromBytes<BirdMigrateCommand>(bytes),
    BirdCommandType.Delete => ByteMarshaller.FromBytes<BirdDeleteCommand>(bytes),
    BirdCommandType.Spawn => ByteMarshaller.FromBytes<BirdSpawnCommand>(bytes),
    BirdCommandType.Pose => ByteMarshaller.FromBytes<BirdPoseCommand>(bytes),
    BirdCommandType.TravelThenPeck => ByteMarshaller.FromBytes<BirdTravelThenPeckCommand>(bytes),
    BirdCommandType.TravelToAnimatedHangout => ByteMarshaller.FromBytes<BirdTravelToAnimatedHangout>(bytes),
    _ => throw new Exception($"Unknown command type: {commandType}")
  };

  /// <summary>
  /// World commands use their own enum, so a tag has to be decoded through the switch for its own
  /// kind.
  /// </summary>
  public static IWorldCommand UnmarshallWorldCommand(WorldCommandType commandType, byte[] bytes) => commandType switch {
    WorldCommandType.BlowWhistle => ByteMarshaller.FromBytes<BlowWhistleCommand>(bytes),
    WorldCommandType.ThrowBirdSeed => ByteMarshaller.FromBytes<ThrowSeedCommand>(bytes),
    WorldCommandType.OpenGateCommand => ByteMarshaller.FromBytes<OpenGateCommand>(bytes),
    WorldCommandType.SpawnPlayerParticles => ByteMarshaller.FromBytes<SpawnPlayerParticlesCommand>(bytes),
    WorldCommandType.PlayOneOffSound => ByteMarshaller.FromBytes<SpawnOneOffSoundCommand>(bytes),
    WorldCommandType.SpawnNextShinyBird => ByteMarshaller.FromBytes<SpawnNextShinyBirdCommand>(bytes),
    _ => throw new Exception($"Unknown command type: {commandType}")
  };
}
