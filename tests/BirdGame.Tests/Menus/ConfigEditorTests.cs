using BirdGame.ConfigEditor;
using BirdGame.ConfigEditorBirdGame;
using BirdGame.Core;
using BirdGameData.Core;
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
        run.Tree.Root.AddChild(dimensionsEditor);
        run.Step();

        statEditor.GetNode<SpinBox>("VarianceNumberEditor/SpinBox").Value = 7.5;
        vectorEditor.GetNode<SpinBox>("Y/SpinBox").Value = 0.25;
        // One offset control per offset of each pose; only those of the pose shown (perched) are visible.
        var head = GameRun.Find<BirdDimensionsOffsetControl>(dimensionsEditor, c => c.Visible && GameRun.Find<Label>(c).Text == "Head Offset");
        run.Click(head.GetNode<Button>("ResetButton"));

        Assert.Equal(7.5f, robin.StatLingerTime.Variance);
        Assert.Equal(0.25f, camera.OffsetInHand.Y);
        Assert.Equal(0f, camera.OffsetInHand.X);
        Assert.Equal(0f, robin.Dimensions.PerchedFrontBack.HeadOffset);
        Assert.Equal(new Vector2(0.05f, 0.1f), robin.Dimensions.PerchedSide.HeadOffset);
    }
}
