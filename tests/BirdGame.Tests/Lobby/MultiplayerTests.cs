/*
 * Checks state that travels between a host and a joiner: biomes the host unlocked before the join,
 * birds the host spawns, a joiner's console command reaching the host, and the host's sprint shown
 * on its player in the joiner's world.
 */
using System.Reflection;
using BirdGame.Player;
using Godot;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Lobby;

public class MultiplayerTests
{
    [Fact]
    public void ALateJoinerIsCaughtUpOnTheGatesTheHostOpened()
    {
        using var host = GameRun.WithConsole();
        host.HostGame();
        host.RunCommand("unlock Blossom");

        using var joiner = host.JoinAsSecondPlayer();
        // A condition that is never true pumps exactly five frames of each run; its false result
        // is not checked.
        joiner.StepUntil(host, () => false, 5);

        // The order is part of the check: Woodland comes before Blossom.
        Assert.Equal([BiomeEnum.Woodland, BiomeEnum.Blossom], joiner.State.WorldState.Progression.BiomesUnlockedInThisWorld());
    }

    [Fact]
    public void BirdAndWorldCommandsTravelBetweenThePlayers()
    {
        using var host = new GameRun();
        host.HostGame();
        // The joiner's settings file allows the console, so the joiner's unlock command below can
        // run.
        using var joiner = host.JoinAsSecondPlayer("""{"allow_console": true}""");
        var hostBirds = host.State.WorldState.BirdAiClient;
        var joinerBirds = joiner.State.WorldState.BirdAiClient;

        // A bird the host spawned after the join, in both worlds.
        int? SharedBird() => hostBirds.AllInstantiatedBirds().Select(bird => bird.BirdId)
            .FirstOrDefault(id => joinerBirds.AllInstantiatedBirds().Any(bird => bird.BirdId == id));
        // SharedBird is null until some bird id is instantiated in both runs.
        Assert.True(joiner.StepUntil(host, () => SharedBird() != null));
        var birdId = SharedBird()!.Value;
        // The same id in both worlds must carry the same bird resource, not just any bird.
        Assert.Equal(hostBirds.GetBirdMarionette(birdId).RealBird!.Resource, joinerBirds.GetBirdMarionette(birdId).RealBird!.Resource);

        joiner.RunCommand("unlock Blossom");
        // One host frame is enough for the joiner's unlock to arrive.
        host.Step();

        Assert.Contains(BiomeEnum.Blossom, host.State.WorldState.Progression.BiomesUnlockedInThisWorld());
    }

    [Fact]
    public void TheHostsSprintingReachesItsPlayerInTheJoinersWorld()
    {
        using var host = new GameRun();
        host.PlayHostedGame();
        using var joiner = host.JoinAsSecondPlayer();
        // The world scene's spawner would bring the host's player into the joiner's world.
        var hostsPlayer = new PlayerController { Name = "1" };
        joiner.Node<Node>(GameRun.WorldPath).AddChild(hostsPlayer);
        // The movement state is a private field, read by reflection on the host's player as the
        // joiner's world holds it.
        var movementState = typeof(PlayerController).GetField("_actualMovementState", BindingFlags.NonPublic | BindingFlags.Instance)!;
        bool IsSprinting() => ((MovementState)movementState.GetValue(hostsPlayer)!).IsSprinting;

        // Sprint is held (the settings' default).
        Input.ParseInputEvent(new InputEventAction { Action = "sprint", Pressed = true, Strength = 1 });
        // The condition reads the joiner's copy of the host's player, so it holds only once the
        // host's sprint has reached the joiner.
        Assert.True(host.StepUntil(joiner, IsSprinting));
        Input.ParseInputEvent(new InputEventAction { Action = "sprint", Pressed = false });
        Assert.True(host.StepUntil(joiner, () => !IsSprinting()));
    }
}
