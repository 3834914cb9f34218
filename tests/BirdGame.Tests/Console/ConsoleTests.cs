/*
 * Checks the developer console through real input. The console action opens it, typed lines run as
 * commands and are echoed after ">>> ", and it stays shut unless the settings allow it. Arrow keys
 * walk the history, and help lists only the commands that can run in the current state.
 * Debug-value commands change world and settings values and are queued as cheat telemetry until
 * the player consents.
 */
using BirdGame.Core;
using BirdGameData.Telemetry;
using Godot;
using Xunit;

namespace BirdGame.Tests.Console;

public class ConsoleTests
{
    [Fact]
    public void TheConsoleActionOpensTheConsoleAndTheTypedCommandRuns()
    {
        using var run = GameRun.WithConsole();

        run.Press("console");
        Assert.True(run.State.Debug.IsConsoleOpen);
        run.Type("givemoney 25");
        // 25 then -5 leaves 20, so givemoney also accepts a negative amount.
        run.Type("givemoney -5");

        Assert.Equal(20, run.State.SerializedState.SaveFile.Wallet.Currency);
        Assert.Contains(">>> givemoney 25", run.ConsoleLog);
        run.Press("ui_cancel");
        Assert.False(run.State.Debug.IsConsoleOpen);
    }

    [Fact]
    public void TheConsoleNeedsTheSettingAndKeepsAHistory()
    {
        // A plain GameRun lacks allow_console, so the action leaves the console shut; the using
        // block disposes this run before the console-enabled one starts.
        using (var locked = new GameRun())
        {
            locked.Press("console");
            Assert.False(locked.State.Debug.IsConsoleOpen);
        }

        using var run = GameRun.WithConsole();
        run.RunCommand("echo first");
        run.RunCommand("echo second");
        // From the empty line, the first Up shows "echo second" and the second "echo first"; Down
        // steps forward again, and one more Down past the newest entry gives an empty line.
        run.PressKey(Key.Up);
        run.PressKey(Key.Up);
        Assert.Equal("echo first", run.ConsoleInput.Text);
        run.PressKey(Key.Down);
        Assert.Equal("echo second", run.ConsoleInput.Text);
        run.PressKey(Key.Down);
        Assert.Equal("", run.ConsoleInput.Text);

        Assert.Contains("Unrecognized command fly", run.RunCommand("fly"));
        Assert.Contains("givemoney: argument 1 should be a whole number", run.RunCommand("givemoney lots"));
        // Help lists only what can run: world debug values appear once in a game.
        Assert.DoesNotContain(" birdcount ", run.RunCommand("help"));
        run.HostGame();
        Assert.Contains(" birdcount ", run.RunCommand("help"));
    }

    [Fact]
    public void DebugValueCommandsSetTheirValuesAndReportACheat()
    {
        using var run = GameRun.WithConsole();
        // Before hosting, birdcount is unrecognised, because the world debug values exist only in
        // a game.
        Assert.Contains("Unrecognized command birdcount", run.RunCommand("birdcount 5"));
        run.HostGame();

        run.RunCommand("birdcount 5");
        // With no argument, ai leaves bird AI disabled, as asserted below.
        run.RunCommand("ai");
        run.RunCommand("pupil on");
        run.RunCommand("logtelemetry");
        // This rejected command is missing from the expected cheat list, so a failed command sends
        // no cheat event.
        Assert.Contains("birdcount: birdcount (argument 1) should be a whole number", run.RunCommand("birdcount many"));

        Assert.Equal(5, run.State.WorldState.Debug.BirdPopulationCap);
        Assert.False(run.State.WorldState.Debug.IsBirdAIEnabled);
        Assert.True(run.State.Debug.IsPupilEnabled);
        // logtelemetry is persisted, so it is checked in settings.json rather than in memory.
        Assert.Contains("\"logtelemetry\": true", File.ReadAllText(Path.Combine(run.UserDirectory, "settings.json")));
        // Once the player consents, the queued rows go out in one batch.
        var commands = new List<string>();
        // Collects the invoked string of each cheat row in a batch, skipping rows of every other
        // event type.
        run.State.Telemetry.SendEventsRequested += request =>
            commands.AddRange(((Telemetry.IRequestWithRows)request).GetRows()
                .Where(row => row.EventTypeId == new TelemetryEventCheatUsed().EventTypeId)
                .Select(row => Newtonsoft.Json.JsonConvert.DeserializeObject<TelemetryEventCheatUsed>(row.Payload)!.InvokedString()));
        // Consent needs both the setting and the finished telemetry flow; one step then sends the
        // queued rows.
        run.State.SerializedState.Settings.AllowTelemetry = true;
        run.State.SerializedState.SaveFile.HasFinishedTelemetryFlow = true;
        run.Step();
        // "ai " keeps a trailing space because it had no argument, and logtelemetry is not counted
        // here as a cheat.
        Assert.Equal(["birdcount 5", "ai ", "pupil on"], commands);
    }
}
