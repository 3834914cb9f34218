// Replaces the studio framework: runs AppleScript through osascript on macOS (does nothing on other systems).
using System;
using System.Diagnostics;
using WelteVikGodot.Core;

namespace WelteVikCore.MacOS;

public static partial class AppleScript
{
    /// <summary>
    /// Runs script with osascript, passing it as one argument so no shell quoting is needed; waits
    /// for it to finish and logs its error output. Returns false off macOS or when it fails.
    /// </summary>
    public static bool RunEscaped(string script)
    {
        if (!OperatingSystem.IsMacOS())
        {
            return false;
        }

        var start = new ProcessStartInfo("osascript")
        {
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        start.ArgumentList.Add("-e");
        start.ArgumentList.Add(script);
        using var process = Process.Start(start);
        if (process == null)
        {
            return false;
        }

        string error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            LocalClient.Error($"osascript failed: {error}");
            return false;
        }

        return true;
    }
}
