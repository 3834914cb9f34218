using BirdGame.Birds;
using BirdGame.ConfigEditor;
using BirdGame.ConfigEditorBirdGame;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using Xunit;

namespace BirdGame.Tests.Menus;

public class ConfigEditorTests
{
    [Fact]
    public void ValuesEnteredInTheConfigEditorsReachTheConfig()
    {
        using var run = new GameRun();
        var robin = BirdSpeciesEnum.Robin.ReadOrDefault();
        var camera = ItemTypeEnum.Camera.ReadOrDefault();
        // The framework's editor (missing) gives each member of the config it edits a field editor.
        var statEditor = new RandomizedBirdStatEditor();
        var vectorEditor = new Vector3Editor();
        var dimensionsEditor = new BirdDimensionsEditor();
        run.Tree.Root.AddChild(statEditor);
        run.Tree.Root.AddChild(vectorEditor);
        statEditor.Initialize(new ConfigField(robin, typeof(BirdSpecies).GetProperty(nameof(BirdSpecies.StatLingerTime))!));
        vectorEditor.Initialize(new ConfigField(camera, typeof(ItemType).GetProperty(nameof(ItemType.OffsetInHand))!));
        dimensionsEditor.Initialize(new ConfigField(robin, typeof(BirdSpecies).GetProperty(nameof(BirdSpecies.Dimensions))!));
        // As its scene does, the preview shows a world of its own, with the camera in front of the bird.
        var swivel = new Node3D { Name = "CameraSwivel" };
        swivel.AddChild(new Camera3D { Name = "Camera3D", Position = new Vector3(0, 0, 3) });
        var preview = new SubViewport { Name = "SubViewport", World3D = new World3D() };
        preview.AddChild(swivel);
        preview.AddChild(new Node3D { Name = "SpawnPoint" });
        dimensionsEditor.GetNode<Node>("WorldOwner").AddChild(preview);
        run.Tree.Root.AddChild(dimensionsEditor);
        run.Step();

        statEditor.GetNode<SpinBox>("VarianceNumberEditor/SpinBox").Value = 7.5;
        vectorEditor.GetNode<SpinBox>("Y/SpinBox").Value = 0.25;
        // One offset control per offset of each pose; only those of the pose shown are visible,
        // and they edit the offsets that the game reads for that pose: front, back, then side.
        var visuals = GameRun.Find<BirdVisuals>(dimensionsEditor);
        for (var pose = 0; pose < 3; pose++)
        {
            var head = GameRun.Find<BirdDimensionsOffsetControl>(dimensionsEditor, c => c.Visible && GameRun.Find<Label>(c).Text == "Head Offset");
            run.Click(head.GetNode<Button>("ResetButton"));
            Assert.Equal(Vector2.Zero, robin.Dimensions.GetOffset(BirdEnd.Head, visuals.Pose.BodyDirection, BirdAnimation.Idle));
            run.Click(dimensionsEditor.GetNode<Button>("HStack/NextPoseButton"));
            run.Step();
        }
        Assert.Equal(7.5f, robin.StatLingerTime.Variance);
        Assert.Equal(0.25f, camera.OffsetInHand.Y);
        Assert.Equal(0f, camera.OffsetInHand.X);
        Assert.Equal((0f, Vector2.Zero), (robin.Dimensions.PerchedFrontBack.HeadOffset, robin.Dimensions.PerchedSide.HeadOffset));
    }
}
