using BirdGame.BirdAi;
using BirdGame.Birds;
using BirdGame.Core;
using BirdGame.Player;
using BirdGame.Items;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.World;

public class ItemTests
{
    [Fact]
    public void ThrownSeedsBringABirdThatPrefersThemToEat()
    {
        using var run = new GameRun();
        run.PlayInQuietLevel();
        var state = run.World;
        var feedABird = AchievementEnum.FeedABird.ReadOrDefault().SteamApiName;
        Steam.ClearAchievement(feedABird);
        run.AddBranch(new Vector3(0, 2, 0), new Vector3(4, 2, 0));
        var id = state.HostSpawnSpecificBird(BirdSpeciesEnum.Robin, new Vector3(2, 5, 0));
        var seeds = new ItemId(ItemTypeEnum.Seeds, AnyConfigEnum.SeedTypeSeedA);
        run.Hold(seeds, 2);

        run.Press("primary_action");

        Assert.Equal(1, run.State.SerializedState.SaveFile.Inventory.GetConsumableQuantity(seeds));
        // The host traced the throw, but a ray hits nothing here: this is its next step on a hit, the decal where
        // the seeds land.
        state.BirdAiClient.SpawnDecal(SeedTypeEnum.SeedA.ReadOrDefault(), 1, state.BirdAiServer.NextProjectileId(), Vector3.Down, new Vector3(6, 0, 0));
        run.Step();
        var decal = run.Node<Node>(GameRun.WorldPath).GetChildren().OfType<BirdSeedDecal>().Single();
        // SeedDecal.tscn holds a collider in its hangout area; the scene-less decal was set up without one, so it is
        // set up again with it, as the scene's would have been.
        decal.GetNode<HangoutArea>("HangoutArea").AddChild(new CollisionShape3D { Shape = new BoxShape3D() });
        decal.Setup(decal.PlayerId, decal.DecalId, decal.ReverseNormal, SeedTypeEnum.SeedA.ReadOrDefault());
        // Physics reports no overlaps: the engine's area_entered for the seeds within the robin's sight.
        var bird = state.BirdAiClient.GetBirdMarionette(id).RealBird!;
        bird.GetNode<Area3D>("DetectArea").EmitSignal(Area3D.SignalName.AreaEntered, decal.GetNode<HangoutArea>("HangoutArea"));

        Assert.True(run.StepUntil(() => bird.CurrentAction is BirdActionGroundEatSeeds, 900));
        Assert.IsType<SeedHangout>(((BirdActionGroundEatSeeds)bird.CurrentAction!).Hangout);
        Assert.True(Steam.GetAchievement(feedABird)["achieved"].AsBool());
    }

    [Fact]
    public void AWhistleCallsItsSpeciesAndTenBlowsEarnWhistleAbuse()
    {
        using var run = new GameRun();
        run.PlayInQuietLevel();
        var state = run.World;
        run.AddBranch(new Vector3(0, 2, 0), new Vector3(4, 2, 0));
        var whistleAbuse = AchievementEnum.WhistleAbuse.ReadOrDefault().SteamApiName;
        Steam.ClearAchievement(whistleAbuse);
        var commands = new List<(BirdCommandType, int)>();
        state.BirdAiServer.BroadcastCommandPacketRequested += (type, bytes) => commands.Add((type, BitConverter.ToInt32(bytes)));
        run.Hold(new ItemId(ItemTypeEnum.Whistle, AnyConfigEnum.BirdSpeciesRobin));
        Assert.IsType<WhistleOverlay>(Assert.Single(run.Node<Control>("/root/GameCore/GameScreen/UI/ItemOverlayRoot").GetChildren()));

        // No robin about: the whistle brings one.
        run.Press("primary_action");
        var robin = Assert.Single(state.BirdAiClient.AllInstantiatedBirds());
        Assert.Equal(BirdSpeciesEnum.Robin, robin.Resource.UidAsEnum());
        Assert.Contains(run.Node<Node>(GameRun.WorldPath).GetChildren(), n => n.Name.ToString().StartsWith("OneOffSoundPlayerDistorted"));

        // Now the robin answers.
        run.Press("primary_action");
        Assert.Equal((BirdCommandType.Tweet, robin.BirdId!.Value), commands.Last());
        Assert.Single(state.BirdAiClient.AllInstantiatedBirds());
        Assert.False(Steam.GetAchievement(whistleAbuse)["achieved"].AsBool());

        for (var i = 0; i < 8; i++)
        {
            run.Press("primary_action");
        }

        Assert.True(Steam.GetAchievement(whistleAbuse)["achieved"].AsBool());
    }

    [Fact]
    public void AShinyBellSpendsOneToBringTheNextShinyAndErrsWhenEmpty()
    {
        using var run = new GameRun();
        run.PlayInQuietLevel();
        var state = run.World;
        run.AddBranch(new Vector3(0, 2, 0), new Vector3(4, 2, 0));
        var errors = 0;
        state.PlayErrorSoundRequested += () => errors++;
        var bell = new ItemId(ItemTypeEnum.ShinyBell);
        run.Hold(bell, 2);

        run.Press("primary_action");

        Assert.True(Assert.Single(state.BirdAiClient.AllInstantiatedBirds()).IsShiny);
        Assert.Equal(1, run.State.SerializedState.SaveFile.Inventory.GetConsumableQuantity(bell));
        // A lobby without shinies gets a plain bird for it.
        state.LobbySettings.EnableShinyBirds = false;
        run.Press("primary_action");
        Assert.Equal(1, state.BirdAiClient.AllInstantiatedBirds().Count(b => !b.IsShiny));
        run.Press("primary_action");
        Assert.Equal(1, errors);
        Assert.Equal(2, state.BirdAiClient.AllInstantiatedBirds().Count());
    }

    [Fact]
    public void AWarpTotemTakesThePlayerToItsUnlockedBiome()
    {
        using var run = new GameRun();
        run.PlayHostedGame();
        var state = run.World;
        var errors = 0;
        state.PlayErrorSoundRequested += () => errors++;
        // The level scene's warp points of both biomes.
        run.AddToLevel(new BiomeWarpPoint(), new Vector3(50, 1, 50), ("_biome", (uint)BiomeEnum.Woodland));
        run.AddToLevel(new BiomeWarpPoint(), new Vector3(-50, 1, -50), ("_biome", (uint)BiomeEnum.Blossom));
        var player = run.Node<PlayerController>(GameRun.WorldPath + "/1");
        var toBlossom = new ItemId(ItemTypeEnum.WarpTotem, AnyConfigEnum.BiomeBlossom);
        var toWoodland = new ItemId(ItemTypeEnum.WarpTotem, AnyConfigEnum.BiomeWoodland);
        var inventory = run.State.SerializedState.SaveFile.Inventory;

        // Blossom Grove's gate is still shut.
        run.Hold(toBlossom, 1);
        run.Press("primary_action");
        Assert.Equal(1, errors);
        Assert.Equal(1, inventory.GetConsumableQuantity(toBlossom));

        run.Hold(toWoodland, 1);
        run.Press("primary_action");
        Assert.Equal(0, inventory.GetConsumableQuantity(toWoodland));
        // Where the totem took the player (who then falls: the scene-less level has no ground).
        Assert.True(player.GlobalPosition.DistanceTo(new Vector3(50, 1, 50)) < 0.5f);
    }
}
