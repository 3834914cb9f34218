/*
 * Adds, saves, removes and resets key bindings through the Keybinds settings tab, and checks that
 * the rebind popup refuses mouse input for pause, needs the same key twice, and closes when cancel
 * is held. Bindings are read straight from Godot's InputMap, which the fixture reloads from
 * project settings before and after each test.
 */
using BirdGame.UI;
using BirdGameData.Serialization;
using Godot;
using Xunit;

namespace BirdGame.Tests.Menus;

public sealed class KeybindTests : IDisposable
{
    // The InputMap outlives a run: every test starts and ends with the project's bindings.
    public KeybindTests() => InputMap.LoadFromProjectSettings();

    public void Dispose() => InputMap.LoadFromProjectSettings();

    /// <summary>
    /// Compares physical keycodes across all of the action's events.
    /// </summary>
    private static bool IsBound(string action, Key key) =>
        InputMap.ActionGetEvents(action).Any(e => e is InputEventKey k && k.PhysicalKeycode == key);

    [Fact]
    public void AKeyBoundTwiceInTheKeybindsTabIsAddedRemovedAndReset()
    {
        using var run = new GameRun();
        run.HostGameAfterConsent();
        var panel = run.OpenSettingsTab(SettingsCategoryType.Keybinds);
        // Rows are found by their label, which still holds the untranslated key "action.jump".
        var row = GameRun.Find<SettingsMenuItemKeybind>(panel, r => GameRun.Find<Label>(r).Text == "action.jump");
        var boundButtons = GameRun.Find<Control>(row, c => c.Name == "Buttons");

        run.Click(GameRun.Find<Button>(row, b => b.Name == "AddBindingButton"));
        Assert.IsType<RebindKeyPopup>(run.TopPopup);
        run.PressKey(Key.K);
        // The first press only asks for confirmation; the same key again binds it.
        Assert.False(IsBound("jump", Key.K));
        run.PressKey(Key.K);

        Assert.Null(run.TopPopup as RebindKeyPopup);
        Assert.True(IsBound("jump", Key.K));
        Assert.Equal(3, boundButtons.GetChildCount());
        run.Press("pause");
        // Saved on closing: the next launch binds it again.
        InputMap.LoadFromProjectSettings();
        // InputMap was just reset, so K can only come back from the keybinds that a new
        // SerializedState loads from the settings file.
        _ = new SerializedState();
        Assert.True(IsBound("jump", Key.K));

        // A bound key is removed by pressing its button twice.
        panel = run.OpenSettingsTab(SettingsCategoryType.Keybinds);
        row = GameRun.Find<SettingsMenuItemKeybind>(panel, r => GameRun.Find<Label>(r).Text == "action.jump");
        // The added binding's button is the row's last one.
        var kButton = GameRun.FindAll<KeybindBoundButton>(row).Last();
        // Reaching the button by keyboard or pad focuses it; that alone does not arm the removal.
        kButton.GrabFocus();
        run.Click(kButton);
        Assert.True(IsBound("jump", Key.K));
        run.Click(kButton);
        Assert.False(IsBound("jump", Key.K));

        // The panel's first item resets the bindings: jump has its project default Space again and
        // no custom keybinds stay saved.
        run.Click(GameRun.Find<SettingsMenuItem>(panel).Button);
        Assert.True(IsBound("jump", Key.Space));
        Assert.Empty(run.State.SerializedState.Settings.Keybinds);
    }

    [Fact]
    public void TheRebindPopupTakesNoMouseButtonForPauseNeedsTheSameInputTwiceAndClosesOnHeldCancel()
    {
        using var run = new GameRun();
        run.HostGameAfterConsent();
        var panel = run.OpenSettingsTab(SettingsCategoryType.Keybinds);
        var row = GameRun.Find<SettingsMenuItemKeybind>(panel, r => GameRun.Find<Label>(r).Text == "action.pause");
        run.Click(GameRun.Find<Button>(row, b => b.Name == "AddBindingButton"));
        var popup = Assert.IsType<RebindKeyPopup>(run.TopPopup);

        // A left click, pressed and released, twice over: pause accepts no mouse button.
        for (var i = 0; i < 2; i++)
        {
            run.Press(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = true }, new InputEventMouseButton { ButtonIndex = MouseButton.Left });
        }

        run.PressKey(Key.K);
        // K then J differ, so neither is taken.
        run.PressKey(Key.J);
        Input.ParseInputEvent(new InputEventAction { Action = "ui_cancel", Pressed = true, Strength = 1 });
        // Half of the hold, 30 frames, is not enough; the popup closes only after the full 60
        // frames.
        run.Step(30);
        Assert.Same(popup, run.TopPopup);
        run.Step(30);
        Input.ParseInputEvent(new InputEventAction { Action = "ui_cancel" });
        run.Step();

        Assert.IsType<PauseMenuUi>(run.TopPopup);
        // Pause still has its two project bindings and nothing was saved.
        Assert.Equal(2, InputMap.ActionGetEvents("pause").Count);
        Assert.Empty(run.State.SerializedState.Settings.Keybinds);
    }
}
