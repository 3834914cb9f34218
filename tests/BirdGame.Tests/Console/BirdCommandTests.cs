/*
 * Drives the bird console commands through a hosted game: autospawn is turned off and existing
 * birds are deleted, two chickadees (one shiny) are spawned onto a woodland ground zone, and then
 * they are moved, posed, deleted and migrated. After each command the test checks the bird AI
 * client's state, and it also checks the error text for malformed arguments.
 */
using BirdGame.Birds;
using BirdGameData.Serialization;
using Godot;
using Xunit;

namespace BirdGame.Tests.Console;

/// <summary>Commands that send the host's bird commands.</summary>
public class BirdCommandTests
{
    [Fact]
    public void BirdCommandsSpawnMoveAndRemoveBirds()
    {
        using var run = GameRun.WithConsole();
        run.HostGame();
        var birds = run.State.WorldState.BirdAiClient;
        // Turning autospawn off and deleting every bird first leaves exactly the two spawned
        // below, so the wait for a count of 2 can succeed.
        run.RunCommand("autospawn false");
        run.RunCommand("deleteall");
        run.AddWoodlandGround();

        run.RunCommand("spawn chickadee");
        run.RunCommand("spawnshiny chickadee");
        Assert.Contains("Could not find bird species matching `zzz`", run.RunCommand("spawnshiny zzz"));
        // No species matches zzz, so this adds no bird; the wait below still expects exactly two.
        run.RunCommand("spawn zzz");
        run.RunCommand("ai false");
        Assert.True(run.StepUntil(() => birds.AllInstantiatedBirds().Count() == 2 && birds.AllInstantiatedBirds().All(bird => !bird.IsFlying)));
        // Sorting the ids makes ids[1] the shiny bird asserted below, so the test relies on ids
        // growing in spawn order.
        var ids = birds.AllBirdIds().Order().ToList();
        Bird Bird(int index) => birds.GetBirdMarionette(ids[index]).RealBird!;
        Assert.All(ids, id => Assert.Equal("Chickadee", birds.GetBirdMarionette(id).RealBird!.Resource.InstanceInfo.Name));
        Assert.True(Bird(1).IsShiny);
        Assert.Contains($"{ids[0]} - Black-capped Chickadee", run.RunCommand("list birds"));

        run.RunCommand($"move {ids[0]} 3,0.5,4");
        Assert.True(run.StepUntil(() => Bird(0).GlobalPosition.DistanceTo(new Vector3(3, 0.5f, 4)) < 0.01f));
        // Speed 0 holds the AI still so the direction set by pose is still there when it is read;
        // 1 restores it afterwards.
        run.RunCommand("aispeed 0");
        run.RunCommand($"pose {ids[1]} 1.5 0.25 10");
        Assert.Equal(new BirdDirection(1.5f, 0.25f, 10), Bird(1).Visuals.CurrentDirection);
        run.RunCommand("aispeed 1");
        Assert.Contains("move: argument 2 should be a vector x,y,z", run.RunCommand($"move {ids[0]} 3,4"));
        Assert.Contains("pose: missing argument 4", run.RunCommand($"pose {ids[1]} 1 2"));

        run.RunCommand($"delete {ids[0]}");
        Assert.Equal([ids[1]], birds.AllBirdIds());
        run.RunCommand("migrate");
        Assert.True(Bird(1).IsMigrating);
        // A migrating bird leaves on its own, so the test steps until no bird ids remain.
        Assert.True(run.StepUntil(() => !birds.AllBirdIds().Any()));
    }
}
