// Stand-in for the Godot engine's C# API: DisplayServer, a headless screen and window whose settings are kept and read back.
namespace Godot;

public static partial class DisplayServer
{
    public enum WindowMode : long
    {
        Windowed = 0,
    }

    public enum VSyncMode : long
    {
        Enabled = 1,
    }

    public enum WindowFlags : long
    {
    }

    public enum MouseMode : long
    {
    }

    public const int MainWindowId = 0;
    public const int ScreenOfMainWindow = -1;

    private static readonly Vector2I _screenSize = new(1920, 1080);
    private static Vector2I _windowSize = new(1152, 648);
    private static Vector2I _windowPosition = new(320, 180);
    private static Vector2I _windowMinSize;
    private static WindowMode _windowMode = WindowMode.Windowed;
    private static VSyncMode _vsync = VSyncMode.Enabled;
    private static readonly HashSet<WindowFlags> _flags = new();
    private static string _clipboard = "";
    private static string _title = "";

    public static Vector2I WindowGetSize(int windowId = MainWindowId) => _windowSize;

    public static void WindowSetSize(Vector2I size, int windowId = MainWindowId)
    {
        if (_windowSize == size)
            return;
        _windowSize = size;
        SceneTree.ForEachTree(tree => tree.Root.OnSizeChanged());
    }

    public static void ClipboardSet(string clipboard) => _clipboard = clipboard ?? "";
}
