/*
 * Changes settings through the pause menu's panels and follows each change into the live settings,
 * the saved settings.json and the engine. The first test shows that changes apply at once but are
 * only written when the menu closes, including a decimal typed under a comma culture. The second
 * drives window mode, vsync, frame cap and master volume into DisplayServer, Engine and
 * AudioServer.
 */
using System.Globalization;
using BirdGame.UI;
using BirdGameData.Serialization;
using Godot;
using Xunit;

namespace BirdGame.Tests.Menus;

public class SettingsTests
{
    /// <summary>
    /// Items are matched by their label, the setting's untranslated key.
    /// </summary>
    private static SettingsMenuItem Item(SettingsPanel panel, string label) =>
        GameRun.Find<SettingsMenuItem>(panel, item => GameRun.Find<Label>(item).Text == label);

    [Fact]
    public void ASettingChangedInThePauseMenuTakesEffectAndIsSavedWhenTheMenuCloses()
    {
        using var run = new GameRun();
        run.HostGameAfterConsent();
        var settingsFile = Path.Combine(run.UserDirectory, "settings.json");
        var panel = run.OpenSettingsTab(SettingsCategoryType.General);

        // Nameplates start shown, so one click turns them off.
        run.Click(Item(panel, "settings.general.show_nameplates").Button);
        Item(panel, "settings.general.look_sensitivity").Slider.GodotSlider.Value = 2; // dragged

        // The change is live at once but not yet on disk.
        Assert.False(run.State.SerializedState.Settings.ShowNameplates);
        Assert.Equal(2f, run.State.SerializedState.Settings.MouseSensitivity);
        Assert.DoesNotContain("\"show_nameplates\": false", File.ReadAllText(settingsFile));
        // The box beside a slider shows "0.50"; a value typed the same way reads alike where the system writes decimal commas.
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with commas, yet "0.75" typed in the box must still read as 0.75.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        var box = GameRun.Find<LineEdit>(Item(panel, "settings.general.scoped_sensitivity").Slider);
        box.Clear();
        box.GrabFocus();
        run.Type("0.75");
        // CurrentCulture belongs to the thread, so it is restored before the assertions and before
        // any later test.
        CultureInfo.CurrentCulture = culture;
        Assert.Equal(0.75f, run.State.SerializedState.Settings.ScopedSensitivity);
        // Closing the pause menu writes settings.json.
        run.Press("pause");
        Assert.Null(run.TopPopup);
        Assert.Contains("\"show_nameplates\": false", File.ReadAllText(settingsFile));
        // The float is written in JSON with a decimal point, as 2.0.
        Assert.Contains("\"mouse_sensitivity\": 2.0", File.ReadAllText(settingsFile));
        Assert.False(run.Node<Control>("/root/GameCore/GameScreen/UI/NameplateLayer").Visible);
    }

    [Fact]
    public void WindowModeVsyncFramerateAndMasterVolumeReachTheEngine()
    {
        using var run = new GameRun();
        // The bus index is taken before the try so that finally can reset the volume.
        var master = AudioServer.GetBusIndex("Master");
        try
        {
            run.HostGameAfterConsent();
            var panel = run.OpenSettingsTab(SettingsCategoryType.Graphics);
            // The player picks "fullscreen", the third of the window modes.
            GameRun.Find<OptionButton>(Item(panel, "settings.graphics.window_mode")).EmitSignal(OptionButton.SignalName.ItemSelected, 2);
            // Vsync starts on, so one click disables it.
            run.Click(Item(panel, "settings.graphics.vsync").Button);
            Item(panel, "settings.graphics.framerate_cap").Slider.GodotSlider.Value = 60;
            // Pause closes the menu so that the Audio tab opens afresh.
            run.Press("pause");
            panel = run.OpenSettingsTab(SettingsCategoryType.Audio);
            Item(panel, "settings.sound.master_volume").Slider.GodotSlider.Value = 0.5;

            Assert.Equal(FullscreenMode.Fullscreen, run.State.SerializedState.Settings.WindowMode);
            Assert.Equal(DisplayServer.WindowMode.ExclusiveFullscreen, DisplayServer.WindowGetMode());
            Assert.Equal(DisplayServer.VSyncMode.Disabled, DisplayServer.WindowGetVsyncMode());
            Assert.Equal(60, Engine.MaxFps);
            // The linear volume is compared to three decimal places.
            Assert.Equal(0.5f, AudioServer.GetBusVolumeLinear(master), 3);
        }
        finally
        {
            // Full volume is restored even when an assertion fails, so later tests get the Master
            // bus at 1.
            AudioServer.SetBusVolumeLinear(master, 1);
        }
    }
}
