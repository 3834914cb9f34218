// Stand-in for the Godot engine's C# API: DisplayServer, a headless screen and window whose settings are kept and read back.
namespace Godot;

public static partial class DisplayServer
{
    public const int MainWindowId = 0;

    private static Vector2I _windowSize = new(1152, 648);
    private static string _clipboard = "";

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
