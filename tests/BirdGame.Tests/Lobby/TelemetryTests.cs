using BirdGame.Core;
using WelteVikCore.Telemetry;
using Xunit;

namespace BirdGame.Tests.Lobby;

public class TelemetryTests
{
    private const string ConsentButtons = "/root/GameCore/PopupContainer/PopupRoot/TelemetryModal/Panel/VBoxContainer/HBoxContainer/";

    [Fact]
    public void ConsentingToTelemetryIsSavedAndLetsTheQueuedEventsGo()
    {
        using var run = new GameRun();

        run.Click(ConsentButtons + "Consent");
        run.Step();

        Assert.False(run.State.PopupManager.IsPopupOpen);
        Assert.Contains("\"allow_telemetry\": true", File.ReadAllText(Path.Combine(run.UserDirectory, "settings.json")));
        Assert.Contains("\"has_seen_telemetry_consent\": true", File.ReadAllText(Path.Combine(run.UserDirectory, "save.json")));
        Assert.Contains("app_started", SentEvents(run));
    }

    [Fact]
    public void DenyingTelemetrySendsNothing()
    {
        using var run = new GameRun();

        run.Click(ConsentButtons + "Deny");
        run.Step(600);

        Assert.Contains("\"allow_telemetry\": false", File.ReadAllText(Path.Combine(run.UserDirectory, "settings.json")));
        Assert.Null(run.State.Telemetry.InProgressRequest);
    }

    [Fact]
    public void TheLastSessionIsSentInOneBatchWithTheNextLaunchsEvents()
    {
        var first = new GameRun();
        first.Click(ConsentButtons + "Consent");
        first.Dispose();
        var lastSession = Path.Combine(first.UserDirectory, "last_session.json");
        Assert.Contains("app_stopped", File.ReadAllText(lastSession));

        using var next = GameRun.LaunchAgain(first.UserDirectory);

        Assert.Equal(["app_stopped", "app_started"], SentEvents(next));
        Assert.False(File.Exists(lastSession));
    }

    [Fact]
    public void ABlackScreenIsReportedAndExplained()
    {
        using var run = new GameRun();
        run.Click(ConsentButtons + "Consent");
        run.HostGame();
        // The uploader has sent the first batch.
        run.State.Telemetry.InProgressRequest = null;

        // The game screen's scene holds the scan. The bug: frames come out empty, all black.
        run.Tree.Root.TransparentBg = true;
        run.State.GameScreenProvider.Value.AddChild(new ScanForBlackScreenBug());
        run.Step(360);

        Assert.Equal("ErrorBlackScreenTitle", run.Node<Godot.Label>("/root/GameCore/PopupContainer/PopupRoot/ErrorPopup/PanelContainer/Content/Title").Text);
        Assert.Contains("error_black_screen", SentEvents(run));
    }

    /// <summary>The event types of the batch handed to the uploader, in order.</summary>
    private static List<string> SentEvents(GameRun run) =>
        ((Telemetry.IRequestWithRows)run.State.Telemetry.InProgressRequest).GetRows().Select(row => row.EventTypeId).ToList();
}
