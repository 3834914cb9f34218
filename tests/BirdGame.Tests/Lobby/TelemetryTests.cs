using BirdGame.Core;
using Newtonsoft.Json;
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
        Assert.Empty(SentEvents(run));
    }

    [Fact]
    public void EventsGoOutInBatchesAndTheLastSessionWithTheNextLaunch()
    {
        var first = new GameRun("""{"allow_console": true}""");
        first.Click(ConsentButtons + "Consent");
        first.Press("console");
        first.Type("givemoney 5");
        first.Step(360);
        first.Dispose();
        Assert.Equal(["auto_locale_chosen", "app_started", "cheat_used"], SentEvents(first).Distinct());
        var lastSession = Path.Combine(first.UserDirectory, "last_session.json");
        Assert.Contains("app_stopped", File.ReadAllText(lastSession));

        using var next = GameRun.LaunchAgain(first.UserDirectory);
        next.Step();

        Assert.Equal(["app_stopped", "app_started"], SentEvents(next).TakeLast(2));
        Assert.False(File.Exists(lastSession));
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
        run.Step(360);

        Assert.Equal("ErrorBlackScreenTitle", run.Node<Godot.Label>("/root/GameCore/PopupContainer/PopupRoot/ErrorPopup/PanelContainer/Content/Title").Text);
        Assert.Contains("error_black_screen", SentEvents(run));
    }

    /// <summary>The event types of the rows sent so far, in order, from the game's log of sent telemetry.</summary>
    private static List<string> SentEvents(GameRun run)
    {
        var log = Path.Combine(run.UserDirectory, "SentTelemetry");
        return File.Exists(log)
            ? File.ReadLines(log).Select(line => JsonConvert.DeserializeObject<TelemetryRowUpload>(line)!.EventTypeId).ToList()
            : [];
    }
}
