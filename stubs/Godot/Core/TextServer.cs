// Stand-in for the Godot engine's C# API: TextServer's enums (wrapping, overrun, justification, direction).
namespace Godot;

public partial class TextServer : RefCounted
{
    public enum AutowrapMode : long
    {
        Off = 0,
        Arbitrary = 1,
        Word = 2,
        WordSmart = 3,
    }

    public enum OverrunBehavior : long
    {
        NoTrimming = 0,
        TrimChar = 1,
        TrimWord = 2,
        TrimEllipsis = 3,
        TrimWordEllipsis = 4,
    }

    [Flags]
    public enum JustificationFlag : long
    {
        None = 0,
        Kashida = 1,
        WordBound = 2,
        TrimEdgeSpaces = 4,
        AfterLastTab = 8,
        ConstrainEllipsis = 16,
        SkipLastLine = 32,
        SkipLastLineWithVisibleChars = 64,
        DoNotSkipSingleLine = 128,
    }

    public enum Direction : long
    {
        Auto = 0,
        Ltr = 1,
        Rtl = 2,
        Inherited = 3,
    }

    public enum Orientation : long
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public enum StructuredTextParser : long
    {
        Default = 0,
        Uri = 1,
        File = 2,
        Email = 3,
        List = 4,
        GDScript = 5,
        Custom = 6,
    }

    public enum VisibleCharactersBehavior : long
    {
        CharsBeforeShaping = 0,
        CharsAfterShaping = 1,
        GlyphsAuto = 2,
        GlyphsLtr = 3,
        GlyphsRtl = 4,
    }
}
