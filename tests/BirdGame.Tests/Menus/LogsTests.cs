/*
 * Runs the getlogs console command in a user folder seeded with a photo and an earlier report. It
 * checks that the new zip holds the settings, the save and the console history, but neither the
 * photo nor the older zip, and that the zip, then the user folder, are opened through shell
 * requests.
 */
using System.IO.Compression;
using Godot;
using Xunit;

namespace BirdGame.Tests.Menus;

public class LogsTests
{
    [Fact]
    public void GetLogsZipsTheUserFolderWithTheConsoleHistoryAndShowsIt()
    {
        using var run = GameRun.WithConsole();
        Directory.CreateDirectory(Path.Combine(run.UserDirectory, "Photos"));
        File.WriteAllText(Path.Combine(run.UserDirectory, "Photos", "photo.json"), "{}");
        // An earlier report has to be left out of the new zip.
        File.WriteAllText(Path.Combine(run.UserDirectory, "logs_1.zip"), "an earlier report");
        run.Press("ui_cancel");
        run.RunCommand("echo \"hello from the console\"");

        run.Type("getlogs");

        // Single proves getlogs made exactly one new zip.
        var zipPath = Directory.GetFiles(run.UserDirectory, "logs_*.zip").Single(p => !p.EndsWith("logs_1.zip"));
        using (var zip = ZipFile.OpenRead(zipPath))
        {
            var names = zip.Entries.Select(e => e.FullName).ToList();
            Assert.Contains("settings.json", names);
            Assert.Contains("save.json", names);
            Assert.DoesNotContain("Photos/photo.json", names);
            Assert.DoesNotContain("logs_1.zip", names);
            using var history = new StreamReader(zip.GetEntry("logs/MESSAGE_HISTORY.log")!.Open());
            // Echo's output line, not the typed command line.
            Assert.Contains("hello from the console", history.ReadToEnd().Split('\n'));
        }

        // The last shell request is the new zip, which shows it to the player.
        Assert.Equal(zipPath, OS.ShellRequests[^1]);
        run.Type("opensavedata");
        Assert.Equal(Path.GetFullPath(run.UserDirectory), Path.GetFullPath(OS.ShellRequests[^1]));
    }
}
