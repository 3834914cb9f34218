// Stand-in for the Godot engine's C# API: OS (platform name, command line, shell, environment, key names).
using System.Diagnostics;
using System.IO;

namespace Godot;

public static partial class OS
{
    /// <summary>
    /// Imitates Godot's OS statics on top of .NET. The platform name and locale come from the host
    /// runtime, and command-line arguments are split at "--". Shell requests are printed and
    /// appended to a list rather than passed to the system.
    /// </summary>
    private static readonly List<string> _shellRequests = new();

    /// <summary>"Windows", "macOS" or "Linux", as Godot names the platform.</summary>
    public static string GetName() =>
        OperatingSystem.IsWindows() ? "Windows" : OperatingSystem.IsMacOS() ? "macOS" : "Linux";

    public static string GetModelName() => "GenericDevice";

    public static string[] GetCmdlineArgs()
    {
        string[] args = System.Environment.GetCommandLineArgs().Skip(1).ToArray();
        int separator = Array.IndexOf(args, "--");
        return separator >= 0 ? args[..separator] : args;
    }

    /// <summary>The arguments after "--" on the command line (Godot passes these to the game untouched).</summary>
    public static string[] GetCmdlineUserArgs()
    {
        string[] args = System.Environment.GetCommandLineArgs().Skip(1).ToArray();
        int separator = Array.IndexOf(args, "--");
        return separator >= 0 ? args[(separator + 1)..] : Array.Empty<string>();
    }

    public static string GetLocale() => System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_') is { Length: > 0 } name ? name : "en";

    /// <summary>Nothing leaves the machine: the request is printed and kept, and no program is started.</summary>
    public static Error ShellOpen(string uri)
    {
        _shellRequests.Add(uri);
        Console.WriteLine($"[OS] shell open: {uri}");
        return Error.Ok;
    }

    /// <summary>
    /// openFolder is ignored here, whereas in Godot, true with a directory path opens that
    /// directory instead of showing it inside its parent.
    /// </summary>
    public static Error ShellShowInFileManager(string fileOrDirPath, bool openFolder = true)
    {
        _shellRequests.Add(fileOrDirPath);
        Console.WriteLine($"[OS] show in file manager: {fileOrDirPath}");
        return Error.Ok;
    }

    /// <summary>What ShellOpen and ShellShowInFileManager were asked to open, in order.</summary>
    public static IReadOnlyList<string> ShellRequests => _shellRequests;

    public static string GetKeycodeString(Key code)
    {
        var names = new List<string>();
        var mask = (KeyModifierMask)code & KeyModifierMask.ModifierMask;
        if (mask.HasFlag(KeyModifierMask.MaskCtrl)) names.Add("Ctrl");
        if (mask.HasFlag(KeyModifierMask.MaskAlt)) names.Add("Alt");
        if (mask.HasFlag(KeyModifierMask.MaskShift)) names.Add("Shift");
        if (mask.HasFlag(KeyModifierMask.MaskMeta)) names.Add("Meta");
        Key key = (Key)((long)code & (long)KeyModifierMask.CodeMask);
        names.Add(key switch
        {
            Key.None => "",
            >= Key.A and <= Key.Z => ((char)key).ToString(),
            >= Key.Key0 and <= Key.Key9 => ((char)key).ToString(),
            Key.Pageup => "PageUp",
            Key.Pagedown => "PageDown",
            Key.Capslock => "CapsLock",
            Key.Numlock => "NumLock",
            Key.Scrolllock => "ScrollLock",
            Key.Sysreq => "SysReq",
            Key.Quoteleft => "QuoteLeft",
            Key.Bracketleft => "BracketLeft",
            Key.Bracketright => "BracketRight",
            Key.Parenleft => "ParenLeft",
            Key.Parenright => "ParenRight",
            Key.Braceleft => "BraceLeft",
            Key.Braceright => "BraceRight",
            Key.Asciitilde => "AsciiTilde",
            Key.Asciicircum => "AsciiCircum",
            Key.Quotedbl => "QuoteDbl",
            Key.Numbersign => "NumberSign",
            Key.KpMultiply => "Kp Multiply",
            Key.KpDivide => "Kp Divide",
            Key.KpSubtract => "Kp Subtract",
            Key.KpPeriod => "Kp Period",
            Key.KpAdd => "Kp Add",
            Key.KpEnter => "Kp Enter",
            >= Key.Kp0 and <= Key.Kp9 => "Kp " + (key - Key.Kp0),
            _ => key.ToString(),
        });
        return string.Join("+", names.Where(n => n.Length > 0));
    }

    public static Key FindKeycodeFromString(string @string)
    {
        foreach (Key key in Enum.GetValues<Key>())
        {
            if (string.Equals(GetKeycodeString(key), @string, StringComparison.OrdinalIgnoreCase)
                || string.Equals(key.ToString(), @string, StringComparison.OrdinalIgnoreCase))
                return key;
        }
        return Key.None;
    }
}
