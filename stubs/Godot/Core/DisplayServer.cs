// Stand-in for the Godot engine's C# API: DisplayServer, a headless screen and window whose settings are kept and read back.
namespace Godot;

public static partial class DisplayServer
{
    public enum WindowMode : long
    {
        Windowed = 0,
        Minimized = 1,
        Maximized = 2,
        Fullscreen = 3,
        ExclusiveFullscreen = 4,
    }

    public enum VSyncMode : long
    {
        Disabled = 0,
        Enabled = 1,
        Adaptive = 2,
        Mailbox = 3,
    }

    public enum WindowFlags : long
    {
        ResizeDisabled = 0,
        Borderless = 1,
        AlwaysOnTop = 2,
        Transparent = 3,
        NoFocus = 4,
        Popup = 5,
        ExtendToTitle = 6,
        MousePassthrough = 7,
    }

    public enum ScreenOrientation : long
    {
        Landscape = 0,
        Portrait = 1,
    }

    public enum MouseMode : long
    {
        Visible = 0,
        Hidden = 1,
        Captured = 2,
        Confined = 3,
        ConfinedHidden = 4,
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

    public static string GetName() => "headless";

    public static int GetScreenCount() => 1;

    public static int GetPrimaryScreen() => 0;

    public static int WindowGetCurrentScreen(int windowId = MainWindowId) => 0;

    public static void WindowSetCurrentScreen(int screen, int windowId = MainWindowId)
    {
    }

    public static Vector2I ScreenGetSize(int screen = ScreenOfMainWindow) => _screenSize;

    public static Vector2I ScreenGetPosition(int screen = ScreenOfMainWindow) => Vector2I.Zero;

    public static Rect2I ScreenGetUsableRect(int screen = ScreenOfMainWindow) => new(Vector2I.Zero, _screenSize);

    public static int ScreenGetDpi(int screen = ScreenOfMainWindow) => 96;

    public static float ScreenGetScale(int screen = ScreenOfMainWindow) => 1f;

    public static float ScreenGetRefreshRate(int screen = ScreenOfMainWindow) => 60f;

    public static Vector2I WindowGetSize(int windowId = MainWindowId) => _windowSize;

    public static void WindowSetSize(Vector2I size, int windowId = MainWindowId)
    {
        if (_windowSize == size)
            return;
        _windowSize = size;
        SceneTree.ForEachTree(tree => tree.Root.OnSizeChanged());
    }

    public static Vector2I WindowGetSizeWithDecorations(int windowId = MainWindowId) => _windowSize;

    public static Vector2I WindowGetPosition(int windowId = MainWindowId) => _windowPosition;

    public static void WindowSetPosition(Vector2I position, int windowId = MainWindowId) => _windowPosition = position;

    public static void WindowSetMinSize(Vector2I minSize, int windowId = MainWindowId) => _windowMinSize = minSize;

    public static Vector2I WindowGetMinSize(int windowId = MainWindowId) => _windowMinSize;

    public static WindowMode WindowGetMode(int windowId = MainWindowId) => _windowMode;

    public static void WindowSetMode(WindowMode mode, int windowId = MainWindowId) => _windowMode = mode;

    public static VSyncMode WindowGetVsyncMode(int windowId = MainWindowId) => _vsync;

    public static void WindowSetVsyncMode(VSyncMode vsyncMode, int windowId = MainWindowId) => _vsync = vsyncMode;

    public static bool WindowGetFlag(WindowFlags flag, int windowId = MainWindowId) => _flags.Contains(flag);

    public static void WindowSetFlag(WindowFlags flag, bool enabled, int windowId = MainWindowId)
    {
        if (enabled)
            _flags.Add(flag);
        else
            _flags.Remove(flag);
    }

    public static void WindowSetTitle(string title, int windowId = MainWindowId) => _title = title;

    public static string WindowGetTitle(int windowId = MainWindowId) => _title;

    public static bool WindowIsFocused(int windowId = MainWindowId) => true;

    public static void WindowMoveToForeground(int windowId = MainWindowId)
    {
    }

    public static void WindowRequestAttention(int windowId = MainWindowId)
    {
    }

    public static bool HasFeature(long feature) => false;

    public static void ClipboardSet(string clipboard) => _clipboard = clipboard ?? "";

    public static string ClipboardGet() => _clipboard;

    public static bool ClipboardHas() => _clipboard.Length > 0;

    public static Vector2I MouseGetPosition() => (Vector2I)Input.MousePosition;

    public static void MouseSetMode(MouseMode mouseMode) => Input.MouseMode = (Input.MouseModeEnum)mouseMode;

    public static MouseMode MouseGetMode() => (MouseMode)Input.MouseMode;

    public static bool IsTouchscreenAvailable() => false;

    public static void VirtualKeyboardShow(string existingText, Rect2 position = default, long type = 0, int maxLength = -1,
        int cursorStart = -1, int cursorEnd = -1)
    {
    }

    public static void VirtualKeyboardHide()
    {
    }

    public static void TtsSpeak(string text, string voice, int volume = 50, float pitch = 1f, float rate = 1f, long utteranceId = 0,
        bool interrupt = false)
    {
    }
}
