/*
 * Covers console commands that reach beyond the save. trailermode and setlocale change the
 * settings and the window, and bind ties a command to a key. volume and bus drive the AudioServer
 * buses and the bus meters popup, and loadingscrim and list players print status. Each test checks
 * the effect on the engine or the settings and the error text for a bad argument.
 */
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Console;

/// <summary>Commands that change the settings, the window, the audio buses and the key binds.</summary>
public class SettingsCommandTests
{
    [Fact]
    public void TrailerModeAndSetLocaleChangeTheSettings()
    {
        using var run = GameRun.WithConsole();
        var settings = run.State.SerializedState.Settings;
        var localeChanges = 0;
        // Counts locale changes so the test can tell that an unknown locale changed nothing.
        settings.LocaleChanged += () => localeChanges++;
        run.HostGame();

        run.RunCommand("trailermode");

        Assert.False(settings.ShowNameplates);
        Assert.Equal(FullscreenMode.Windowed, settings.WindowMode);
        Assert.Equal(200, settings.DetailDistance);
        Assert.Equal(new Vector2I(1920, 1080), DisplayServer.WindowGetSize());
        Assert.True(run.State.WorldState.Debug.HideTransmitUi);
        // Reset so that any locale change made by trailermode is not counted.
        localeChanges = 0;
        // No locale matches klingon, so the count stays 0; english then raises exactly one change.
        run.RunCommand("setlocale klingon");
        Assert.Equal(0, localeChanges);
        run.RunCommand("setlocale english");
        Assert.Equal(1, localeChanges);
        Assert.Equal("English", settings.Locale.ReadOrDefault().InstanceInfo.Name);
    }

    [Fact]
    public void ABoundKeyRunsItsCommandWhileTheConsoleIsClosed()
    {
        using var run = GameRun.WithConsole();
        var wallet = run.State.SerializedState.SaveFile.Wallet;

        // The quotes keep "givemoney 7" together as one argument.
        run.RunCommand("bind F5 \"givemoney 7\"");
        // RunCommand left the console open, so this F5 goes to the console and runs nothing. Once
        // ui_cancel closes the console, two presses give 7 + 7 = 14.
        run.PressKey(Key.F5);
        Assert.Equal(0, wallet.Currency);
        run.Press("ui_cancel");
        run.PressKey(Key.F5);
        run.PressKey(Key.F5);

        Assert.Equal(14, wallet.Currency);
        Assert.Contains("bind: Key Name (argument 1) should be one of", run.RunCommand("bind NoSuchKey echo"));
    }

    [Fact]
    public void AudioCommandsSetBusesAndShowTheirMeters()
    {
        using var run = GameRun.WithConsole();
        // The bus index is looked up by name: bus commands take the index, while volume takes the
        // bus name.
        var master = AudioServer.GetBusIndex("Master");

        run.RunCommand("volume master 0.5");
        run.RunCommand($"bus mute {master}");
        // The third argument is the precision, so the volume is compared to 3 decimal places.
        Assert.Equal(0.5f, AudioServer.GetBusVolumeLinear(master), 3);
        Assert.True(AudioServer.IsBusMute(master));
        // "(-> )" shows that Master sends to no other bus.
        Assert.Contains("Master (-> ) volume = 0.5", run.RunCommand("bus list"));
        run.RunCommand("busmeters");
        // The first meter's label shows the bus name and its linear volume to two decimals.
        var meter = run.Node<BusMetersPopup>("/root/GameCore/PopupContainer/PopupRoot/BusMetersPopup").GetChildren().OfType<BusMeter>().First();
        Assert.Equal("Master 0.50", meter.GetNode<Label>("Label").Text);

        run.RunCommand($"bus unmute {master}");
        run.RunCommand($"bus volume {master} 1");
        Assert.False(AudioServer.IsBusMute(master));
        Assert.Equal(1f, AudioServer.GetBusVolumeLinear(master), 3);
        Assert.Contains("volume: argument 1 should be one of Master", run.RunCommand("volume Nowhere 1"));
        // bus needs a whole-number index, so "all" is rejected.
        Assert.Contains("bus: Bus (argument 2) should be a whole number", run.RunCommand("bus mute all"));
    }

    [Fact]
    public void StatusCommandsPrintWhatTheGameKnows()
    {
        using var run = GameRun.WithConsole();

        // A set flag plus a counter of 1 shows the scrim. Clearing the flag and decrementing back
        // to 0 hides it.
        run.RunCommand("loadingscrim set pictures");
        run.RunCommand("loadingscrim increment");
        Assert.Contains("Loading scrim shown, counter 1, flags [pictures]", run.RunCommand("loadingscrim status"));
        run.RunCommand("loadingscrim clear pictures");
        run.RunCommand("loadingscrim decrement");
        Assert.False(run.State.LoadingStatus.ShouldShowLoadingScrim);
        Assert.Contains("loadingscrim: missing Flag Name (argument 2)", run.RunCommand("loadingscrim set"));
        run.HostGame();

        // Once hosted, the only player is the local Steam persona, with 0 stars.
        Assert.Contains($"1 {SteamWrapper.Instance.GetPersonaName()}, 0 stars", run.RunCommand("list players"));
    }
}
