using BirdGame.BirdAi;
using BirdGame.Birds;
using BirdGame.Player;
using Godot;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.World;

public class BirdTests
{
    [Fact]
    public void BirdsSpawnUpToTheLevelsCapInTheRaritiesShares()
    {
        using var run = new GameRun();
        run.PlayHostedGame();
        // The level scene's two biome zones and a branch in both.
        run.AddBiomeZone(BiomeEnum.Woodland, Vector3.Zero);
        run.AddBiomeZone(BiomeEnum.Blossom, Vector3.Zero);
        var branch = run.AddBranch(new Vector3(0, 2, 0), new Vector3(4, 2, 0)).Hangout!;

        run.Step(180);

        var birds = run.World.BirdAiClient.AllInstantiatedBirds().ToList();
        // GooseLake's bird_population_cap.
        Assert.Equal(20, birds.Count);
        Assert.All(birds, bird => Assert.NotNull(run.World.BirdAiServer.GetBirdBrain(bird.BirdId!.Value)));
        Assert.Equal(20, branch.HostCountOccupants());
        // Common, uncommon and rare in their count_per_pool shares (6, 3, 1).
        var perRarity = birds.GroupBy(b => b.Resource.Rarity).ToDictionary(g => g.Key, g => g.Count());
        Assert.Equal(12, perRarity[RarityEnum.N1Common]);
        Assert.Equal(6, perRarity[RarityEnum.N2Uncommon]);
        Assert.Equal(2, perRarity[RarityEnum.N3Rare]);
        // The spawn bag, which makes the choice, counts the birds that are there (not those that left).
        Assert.Equal(perRarity.OrderBy(p => p.Key), run.World.SpawnBag.CountsPerRarity().Select(p => KeyValuePair.Create(p.Item1, p.Item2)).OrderBy(p => p.Key));
    }

    [Fact]
    public void AShinyBirdComesWithinTenMinutes()
    {
        using var run = new GameRun();
        run.PlayHostedGame();
        run.AddBiomeZone(BiomeEnum.Woodland, Vector3.Zero);
        run.AddBranch(new Vector3(0, 2, 0), new Vector3(4, 2, 0));
        // The console's aispeed: bird time runs at 60 times real time.
        run.World.Debug.BirdAiSpeed = 60;

        Assert.True(run.StepUntil(() => run.World.BirdAiClient.AllInstantiatedBirds().Any(b => b.IsShiny), 620));
    }

    [Fact]
    public void ABirdPerchesLingersTweetsMovesOnAndMigrates()
    {
        using var run = new GameRun();
        run.PlayInQuietLevel();
        var state = run.World;
        var near = run.AddBranch(new Vector3(0, 2, 0), new Vector3(4, 2, 0)).Hangout!;
        var far = run.AddBranch(new Vector3(20, 2, 0), new Vector3(24, 2, 0)).Hangout!;
        // The console's aispeed: a robin's life (90 ± 30 s of thinking) in a few seconds.
        state.Debug.BirdAiSpeed = 8;

        var commands = new List<BirdCommandType>();
        state.BirdAiServer.BroadcastCommandPacketRequested += (type, _) => commands.Add(type);
        var id = state.HostSpawnSpecificBird(BirdSpeciesEnum.Robin, new Vector3(0, 10, 0));
        var marionette = state.BirdAiClient.GetBirdMarionette(id);
        run.StepUntil(() =>
        {
            // Wherever it perches, it sits on one of the branches.
            if (marionette.RealBird?.CurrentAction is BirdActionDance)
            {
                var position = marionette.RealBird.GlobalPosition;
                Assert.Equal(2, position.Y, 0.01);
                Assert.True(position.X is >= 0 and <= 4 or >= 20 and <= 24);
            }

            return !state.BirdAiClient.AllBirdIds().Contains(id);
        }, 3000);

        Assert.Contains(BirdCommandType.Tweet, commands);
        Assert.Equal(BirdCommandType.Migrate, commands.Last());
        // It lingered on a branch, then chose again, before its migration time ran out.
        Assert.True(commands.Count(c => c == BirdCommandType.TravelThenDance) >= 2);
        Assert.Null(state.BirdAiServer.GetBirdBrain(id));
        Assert.Equal(0, near.HostCountOccupants() + far.HostCountOccupants());
    }
}

public class BirdActionTests
{
    [Fact]
    public void ABirdFleesAPlayerWalkingNearItsPerch()
    {
        using var run = new GameRun();
        run.PlayInQuietLevel();
        var state = run.World;
        var near = run.AddBranch(new Vector3(0, 2, 0), new Vector3(4, 2, 0));
        var far = run.AddBranch(new Vector3(40, 2, 0), new Vector3(44, 2, 0));
        var id = state.HostSpawnSpecificBird(BirdSpeciesEnum.Robin, new Vector3(2, 5, 0));
        run.Step();
        state.HostForceJoinHangout(id, near.Hangout!.Id);
        var bird = state.BirdAiClient.GetBirdMarionette(id).RealBird!;
        Assert.True(run.StepUntil(() => bird.CurrentAction is BirdActionDance));

        // The player scene's stink-when-moves area.
        var player = run.Node<PlayerController>(GameRun.WorldPath + "/1");
        var stink = new StinkWhenMovesArea();
        player.AddChild(stink);
        // Physics reports no overlaps: the engine's area_entered for the stink around the near branch, and for the
        // far branch within the robin's sight.
        stink.EmitSignal(Area3D.SignalName.AreaEntered, near);
        bird.GetNode<Area3D>("DetectArea").EmitSignal(Area3D.SignalName.AreaEntered, far);
        // The player walks (and, with no ground here, falls too).
        Input.ParseInputEvent(new InputEventAction { Action = "move_forward", Pressed = true, Strength = 1 });
        var fled = run.StepUntil(() => far.Hangout!.HostCountOccupants() == 1, 20);
        Input.ParseInputEvent(new InputEventAction { Action = "move_forward", Pressed = false });

        // It left at once (well within its linger time of 2 to 6 s) and lands on the far branch.
        Assert.True(fled);
        Assert.True(near.Hangout.Smell < 0);
        Assert.Equal(0, near.Hangout.HostCountOccupants());
        Assert.True(run.StepUntil(() => bird.CurrentAction is BirdActionDance && bird.GlobalPosition.X >= 40, 300));
    }

    [Fact]
    public void EachKindOfHangoutGivesItsAction()
    {
        using var run = new GameRun();
        run.PlayInQuietLevel();
        var state = run.World;
        // The level scene's trunk, hop and soar areas, wander zone and attach point, each over its collider.
        var trunk = Hangout(run.AddToLevel(WithShape(new TrunkHangoutArea(), new CylinderShape3D()), new Vector3(10, 0, 0), ("_perchPointType", (uint)PerchPointTypeEnum.Trunk)));
        var ground = Hangout(run.AddToLevel(WithShape(new GroundHangoutPlaneArea(), new BoxShape3D()), new Vector3(-10, 0, 0), ("_perchPointType", (uint)PerchPointTypeEnum.HopOnGround)));
        var sky = Hangout(run.AddToLevel(WithShape(new GroundHangoutPlaneArea(), new BoxShape3D { Size = new Vector3(20, 5, 20) }), new Vector3(0, 30, 0), ("_perchPointType", (uint)PerchPointTypeEnum.Soaring)));
        run.AddToLevel(WithShape(new WanderZoneOwner(), new BoxShape3D()), new Vector3(0, 0, 10), ("_perchPointType", (uint)PerchPointTypeEnum.HopOnGround));
        var wander = state.BirdAiClient.AllHangouts().OfType<WanderZone>().Single();
        run.AddToLevel(new AttachPointOwner(), new Vector3(0, 3, -10), ("_perchPointType", (uint)PerchPointTypeEnum.Tree));
        var attach = state.BirdAiClient.AllHangouts().OfType<AttachPointHangout>().Single();

        var expected = new (Hangout Hangout, BirdSpeciesEnum Species, Type Action)[]
        {
            (trunk, BirdSpeciesEnum.DownyWoodpecker, typeof(BirdActionPeck)),
            (ground, BirdSpeciesEnum.Robin, typeof(BirdActionGroundHop)),
            (sky, BirdSpeciesEnum.RedTailedHawk, typeof(BirdActionSoar)),
            (wander, BirdSpeciesEnum.Chickadee, typeof(BirdActionWander)),
            (attach, BirdSpeciesEnum.Robin, typeof(BirdActionDance)),
        };
        var birds = expected.Select(e => state.HostSpawnSpecificBird(e.Species, new Vector3(0, 5, 0))).ToList();
        run.Step();
        for (var i = 0; i < expected.Length; i++)
        {
            // The console's `hangout` command.
            state.HostForceJoinHangout(birds[i], expected[i].Hangout.Id);
        }

        Assert.True(run.StepUntil(() => expected.Select((e, i) => state.BirdAiClient.GetBirdMarionette(birds[i]).RealBird?.CurrentAction?.GetType() == e.Action).All(x => x), 600));
        Assert.Equal(attach.WorldPosition, state.BirdAiClient.GetBirdMarionette(birds[4]).RealBird!.GlobalPosition);
    }

    private static T WithShape<T>(T area, Shape3D shape) where T : Node3D
    {
        area.AddChild(new CollisionShape3D { Shape = shape });
        return area;
    }

    private static Hangout Hangout(HangoutArea area) => area.Hangout!;
}
