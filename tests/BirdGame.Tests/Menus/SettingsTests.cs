using BirdGame.UI;
using BirdGameData.Serialization;
using Godot;
using Xunit;

namespace BirdGame.Tests.Menus;

public class SettingsTests
{
    private static SettingsMenuItem Item(SettingsPanel panel, string label) =>
        GameRun.Find<SettingsMenuItem>(panel, item => GameRun.Find<Label>(item).Text == label);

    [Fact]
    public void ASettingChangedInThePauseMenuTakesEffectAndIsSavedWhenTheMenuCloses()
    {
        using var run = new GameRun();
        run.HostGameAfterConsent();
        var settingsFile = Path.Combine(run.UserDirectory, "settings.json");
        var panel = run.OpenSettingsTab(SettingsCategoryType.General);

        run.Click(Item(panel, "settings.general.show_nameplates").Button);
        Item(panel, "settings.general.look_sensitivity").Slider.GodotSlider.Value = 2; // dragged

        Assert.False(run.State.SerializedState.Settings.ShowNameplates);
        Assert.Equal(2f, run.State.SerializedState.Settings.MouseSensitivity);
        Assert.DoesNotContain("\"show_nameplates\": false", File.ReadAllText(settingsFile));
        run.Press("pause");
        Assert.Null(run.TopPopup);
        Assert.Contains("\"show_nameplates\": false", File.ReadAllText(settingsFile));
        Assert.Contains("\"mouse_sensitivity\": 2.0", File.ReadAllText(settingsFile));
        Assert.False(run.Node<Control>("/root/GameCore/GameScreen/UI/NameplateLayer").Visible);
    }
}
