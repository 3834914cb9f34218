using BirdGame.Birds;
using BirdGame.Objects;
using BirdGame.Player;
using BirdGame.UI;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.World;

public class PlayerTests
{
    [Fact]
    public void AGateOpensItsBiomeOnceThePlayerHasTheStarsForIt()
    {
        using var run = new GameRun();
        run.PlayHostedGame();
        var state = run.World;
        // The level scene's gate and force field for Blossom Grove (3 stars in GooseLakeProgression).
        var gate = run.AddToLevel(new BiomeGate(), new Vector3(0, 0, -20), ("_biomeEnum", (uint)BiomeEnum.Blossom));
        var blocker = run.AddToLevel(new BiomeBlocker(), new Vector3(0, 0, -21), ("_biome", (uint)BiomeEnum.Blossom));
        // Physics reports no bodies: the engine's body_entered as the player walks up to the gate.
        var player = run.Node<PlayerController>(GameRun.WorldPath + "/1");
        gate.GetNode<Area3D>("InteractDistanceVolume").EmitSignal(Area3D.SignalName.BodyEntered, player);

        run.Press("interact");
        Assert.DoesNotContain(BiomeEnum.Blossom, state.Progression.BiomesUnlockedInThisWorld());

        // Three stars, as developing a good photo gives them.
        run.State.SerializedState.SaveFile.Guidebook.SetStarCountIgnoringPhoto(BirdSpeciesEnum.Robin, GuidebookPose.Side, 3);
        run.Step();
        run.Press("interact");

        Assert.Contains(BiomeEnum.Blossom, state.Progression.BiomesUnlockedInThisWorld());
        Assert.Contains(BiomeEnum.Blossom, run.State.SerializedState.SaveFile.Progression.UnlockedBiomes());
        Assert.Equal(0u, gate.GetNode<StaticBody3D>("StaticBody3D").CollisionLayer);
        Assert.Equal(0u, blocker.CollisionLayer);
    }

    [Fact]
    public void ThePlayerWalksHoldsAnItemWavesShowsItsLooksAndGetsPoopedOn()
    {
        using var run = new GameRun();
        run.PlayHostedGame();
        var state = run.World;
        var player = run.Node<PlayerController>(GameRun.WorldPath + "/1");
        var arms = player.GetNode<PlayerArms>("Pivot/ThirdPersonVisual/FacePivot/NOANIM-HeightAdjuster/Arms");

        var start = player.GlobalPosition;
        Input.ParseInputEvent(new InputEventAction { Action = "move_forward", Pressed = true, Strength = 1 });
        run.Step(60);
        Input.ParseInputEvent(new InputEventAction { Action = "move_forward", Pressed = false });
        run.Step();
        // About 5 units in a second, along the way the player faces (-Z).
        Assert.InRange(start.Z - player.GlobalPosition.Z, 4f, 6f);

        run.Press("item_2");
        Assert.Equal(ItemTypeEnum.Binoculars, state.Hotbar.CurrentItem!.ItemType());
        Assert.NotNull(arms.HeldItemModel);
        Assert.IsType<BinocularUi>(Assert.Single(run.Node<Control>("/root/GameCore/GameScreen/UI/ItemOverlayRoot").GetChildren()));

        run.Press("emote_wave");
        Assert.Equal("wave", arms.GetNode<AnimationPlayer>("RightArmAnimationPlayer").CurrentAnimation);

        Assert.Equal(GodotSteam.Steam.GetPersonaName(), player.PlayerName);
        run.State.SerializedState.SaveFile.Cosmetics.SetValue(c => c.BodyColor = "3366cc");
        // As the character creator does when it closes.
        state.LocalPlayerState.InvokeCosmeticsChanged();
        run.Step();
        Assert.Equal(new Color("3366cc"), player.CurrentVisibleCosmetics.BodyColor);

        // The player scene's attach point on the head, and a branch for a robin to come and go from.
        var head = new AttachPointOwner();
        head.Set("_perchPointType", (uint)PerchPointTypeEnum.Tree);
        player.GetNode<Node3D>("Pivot").AddChild(head);
        run.AddBiomeZone(BiomeEnum.Woodland, Vector3.Zero);
        var branch = run.AddBranch(new Vector3(0, 2, 0), new Vector3(4, 2, 0)).Hangout!;
        var headHangout = state.BirdAiClient.AllHangouts().OfType<AttachPointHangout>().Single();
        var robin = state.HostSpawnSpecificBird(BirdSpeciesEnum.Robin, new Vector3(0, 5, 0));
        run.Step();

        var poops = player.GetNode<Node3D>("Pivot/ThirdPersonVisual/CrouchScaler/Body/BodyDecalRoot");
        void SixtyVisits()
        {
            for (var i = 0; i < 60; i++)
            {
                state.HostForceJoinHangout(robin, headHangout.Id);
                state.HostForceJoinHangout(robin, branch.Id);
            }

            run.Step();
        }

        // One visit in four ends in a dropping, unless the lobby turned them off.
        state.LobbySettings.EnableBirdPoop = false;
        SixtyVisits();
        Assert.Empty(poops.GetChildren());
        state.LobbySettings.EnableBirdPoop = true;
        SixtyVisits();
        Assert.NotEmpty(poops.GetChildren().OfType<BirdPoopDecalAnimation>());
    }
}
