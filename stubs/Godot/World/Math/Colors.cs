// Stand-in for the Godot engine's C# API: Colors, the named colours (Godot's values).
namespace Godot;

public static partial class Colors
{
    public static Color Black => Color.Color8(0, 0, 0);
    public static Color Blue => Color.Color8(0, 0, 255);
    public static Color Chartreuse => Color.Color8(127, 255, 0);
    public static Color Cyan => Color.Color8(0, 255, 255);
    public static Color DarkBlue => Color.Color8(0, 0, 139);
    public static Color DarkCyan => Color.Color8(0, 139, 139);
    public static Color DarkOrange => Color.Color8(255, 140, 0);
    public static Color DarkRed => Color.Color8(139, 0, 0);
    public static Color DarkSlateGray => Color.Color8(47, 79, 79);
    public static Color DodgerBlue => Color.Color8(30, 144, 255);
    public static Color Gold => Color.Color8(255, 215, 0);
    public static Color Goldenrod => Color.Color8(218, 165, 32);
    public static Color Gray => Color.Color8(190, 190, 190);
    public static Color IndianRed => Color.Color8(205, 92, 92);
    public static Color Lavender => Color.Color8(230, 230, 250);
    public static Color LightBlue => Color.Color8(173, 216, 230);
    public static Color LightGreen => Color.Color8(144, 238, 144);
    public static Color Lime => Color.Color8(0, 255, 0);
    public static Color Magenta => Color.Color8(255, 0, 255);
    public static Color MediumOrchid => Color.Color8(186, 85, 211);
    public static Color Orange => Color.Color8(255, 165, 0);
    public static Color OrangeRed => Color.Color8(255, 69, 0);
    public static Color Red => Color.Color8(255, 0, 0);
    public static Color Violet => Color.Color8(238, 130, 238);
    public static Color White => Color.Color8(255, 255, 255);
    public static Color Yellow => Color.Color8(255, 255, 0);
}
