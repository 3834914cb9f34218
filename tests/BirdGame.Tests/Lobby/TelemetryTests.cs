/*
 * Checks telemetry consent and sending: consenting is saved and lets queued events go, denying
 * sends nothing, events leave in batches while the last session's row and any unsent rows go out
 * on the next launch, and a black screen is reported. SentTelemetry reads back the event types
 * logged in the run's user folder.
 */
using BirdGame.Core;
using Xunit;

namespace BirdGame.Tests.Lobby;

public class TelemetryTests
{
    /// <summary>
    /// Ends with a slash so a button name can be appended, as in ConsentButtons + "Consent".
    /// </summary>
    public const string ConsentButtons = "/root/GameCore/PopupContainer/PopupRoot/TelemetryModal/Panel/VBoxContainer/HBoxContainer/";

    [Fact]
    public void ConsentingToTelemetryIsSavedAndLetsTheQueuedEventsGo()
    {
        using var run = new GameRun();

        run.Click(ConsentButtons + "Consent");
        run.Step();

        Assert.False(run.State.PopupManager.IsPopupOpen);
        Assert.Contains("\"allow_telemetry\": true", File.ReadAllText(Path.Combine(run.UserDirectory, "settings.json")));
        Assert.Contains("\"has_seen_telemetry_consent\": true", File.ReadAllText(Path.Combine(run.UserDirectory, "save.json")));
        Assert.Contains("app_started", run.SentTelemetry());
    }

    [Fact]
    public void DenyingTelemetrySendsNothing()
    {
        using var run = new GameRun();

        run.Click(ConsentButtons + "Deny");
        // 600 frames give any send ample time, so an empty log means nothing was sent.
        run.Step(600);

        Assert.Contains("\"allow_telemetry\": false", File.ReadAllText(Path.Combine(run.UserDirectory, "settings.json")));
        Assert.Empty(run.SentTelemetry());
    }

    [Fact]
    public void EventsGoOutInBatchesAndTheLastSessionWithTheNextLaunch()
    {
        // Not in a using: it is disposed by hand and its user folder is then launched again.
        var first = GameRun.WithConsole();
        first.Click(ConsentButtons + "Consent");
        first.RunCommand("givemoney 5");
        // 360 frames let the batch go out.
        first.Step(360);
        first.Dispose();
        // Distinct keeps first occurrences in order, so repeated event types still match.
        Assert.Equal(["auto_locale_chosen", "app_started", "cheat_used"], first.SentTelemetry().Distinct());
        var lastSession = Path.Combine(first.UserDirectory, "last_session.json");
        // Quitting writes app_stopped to last_session.json for the next launch to send.
        Assert.Contains("app_stopped", File.ReadAllText(lastSession));
        // A row a session left unsent.
        var unsent = Path.Combine(first.UserDirectory, "Telemetry", "Unsent", "cheat_used_1.json");
        Directory.CreateDirectory(Path.GetDirectoryName(unsent)!);
        // Copies the last sent row into the Unsent folder, so the next launch has a row to send
        // from it.
        File.WriteAllText(unsent, File.ReadLines(Path.Combine(first.UserDirectory, "SentTelemetry")).Last());

        using var next = GameRun.LaunchAgain(first.UserDirectory);
        next.Step();

        // The next launch sends the last session's app_stopped, then the unsent row, then its own
        // app_started.
        Assert.Equal(["app_stopped", "cheat_used", "app_started"], next.SentTelemetry().TakeLast(3));
        Assert.False(File.Exists(lastSession));
        // Both files are removed once their rows have gone out.
        Assert.False(File.Exists(unsent));
    }

    [Fact]
    public void ABlackScreenIsReportedAndExplained()
    {
        using var run = new GameRun();
        run.Click(ConsentButtons + "Consent");
        run.HostGame();

        // The game screen's scene holds the scan. The bug: frames come out empty, all black.
        run.Tree.Root.TransparentBg = true;
        run.State.GameScreenProvider.Value.AddChild(new ScanForBlackScreenBug());
        // 360 frames give the scan time to notice and report.
        run.Step(360);

        Assert.Equal("ErrorBlackScreenTitle", run.Node<Godot.Label>("/root/GameCore/PopupContainer/PopupRoot/ErrorPopup/PanelContainer/Content/Title").Text);
        Assert.Contains("error_black_screen", run.SentTelemetry());
    }
}
