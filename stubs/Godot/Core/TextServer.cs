// Stand-in for the Godot engine's C# API: TextServer's enums (wrapping, overrun, justification, direction).
namespace Godot;

public partial class TextServer : RefCounted
{
    public enum AutowrapMode : long
    {
        Off = 0,
        WordSmart = 3,
    }

    public enum OverrunBehavior : long
    {
        NoTrimming = 0,
        TrimEllipsis = 3,
    }

    [Flags]
    public enum JustificationFlag : long
    {
        Kashida = 1,
        WordBound = 2,
    }

    public enum Direction : long
    {
        Auto = 0,
    }

    public enum Orientation : long
    {
        Horizontal = 0,
    }
}
