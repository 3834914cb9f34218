// Stand-in for the Godot engine's C# API: DisplayServer, a headless screen and window whose settings are kept and read back.
namespace Godot;

public static partial class DisplayServer
{
    public enum WindowMode : long
    {
        Windowed = 0,
        Fullscreen = 3,
        ExclusiveFullscreen = 4,
    }

    public enum VSyncMode : long
    {
        Disabled = 0,
        Enabled = 1,
    }

    public const int MainWindowId = 0;

    private static Vector2I _windowSize = new(1152, 648);
    private static WindowMode _windowMode = WindowMode.Windowed;
    private static VSyncMode _vsync = VSyncMode.Enabled;
    private static string _clipboard = "";

    /// <summary>
    /// windowId is ignored: every id reads and writes the one window, where Godot addresses each
    /// window by its id.
    /// </summary>
    public static Vector2I WindowGetSize(int windowId = MainWindowId) => _windowSize;

    public static void WindowSetSize(Vector2I size, int windowId = MainWindowId)
    {
        if (_windowSize == size)
            return;
        _windowSize = size;
        SceneTree.ForEachTree(tree => tree.Root.OnSizeChanged());
    }

    public static WindowMode WindowGetMode(int windowId = MainWindowId) => _windowMode;

    public static void WindowSetMode(WindowMode mode, int windowId = MainWindowId) => _windowMode = mode;

    public static VSyncMode WindowGetVsyncMode(int windowId = MainWindowId) => _vsync;

    public static void WindowSetVsyncMode(VSyncMode vsyncMode, int windowId = MainWindowId) => _vsync = vsyncMode;

    public static void ClipboardSet(string clipboard) => _clipboard = clipboard ?? "";

    public static string ClipboardGet() => _clipboard;
}
