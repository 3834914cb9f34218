// Stand-in for the Godot engine's C# API: Color (RGBA floats, 0..1).
using System;
using System.Globalization;

namespace Godot;

public partial struct Color : IEquatable<Color>
{
    public float R;
    public float G;
    public float B;
    public float A;

    public Color(float r, float g, float b, float a = 1f)
    {
        R = r;
        G = g;
        B = b;
        A = a;
    }

    public Color(Color c, float a)
    {
        R = c.R;
        G = c.G;
        B = c.B;
        A = a;
    }

    /// <summary>
    /// Godot also accepts a colour name here when the text is not a valid HTML code. This stub only
    /// parses hex, so a name throws from FromHtml.
    /// </summary>
    public Color(string code)
    {
        this = FromHtml(code);
    }

    public int A8
    {
        readonly get => (int)MathF.Round(A * 255f);
        set => A = value / 255f;
    }

    /// <summary>Relative luminance (Rec. 709), for a colour in linear space.</summary>
    public readonly float Luminance => 0.2126f * R + 0.7152f * G + 0.0722f * B;

    public static Color Color8(byte r8, byte g8, byte b8, byte a8 = 255) => new(r8 / 255f, g8 / 255f, b8 / 255f, a8 / 255f);

    /// <summary>Parses "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA" (the '#' is optional).</summary>
    public static Color FromHtml(string rgba)
    {
        if (rgba.StartsWith('#'))
            rgba = rgba[1..];
        bool shortForm = rgba.Length is 3 or 4;
        bool hasAlpha = rgba.Length is 4 or 8;
        if (rgba.Length is not (3 or 4 or 6 or 8))
            throw new ArgumentOutOfRangeException(nameof(rgba), $"Invalid color code: {rgba}");
        float Channel(int index)
        {
            if (shortForm)
                return int.Parse(rgba.AsSpan(index, 1), NumberStyles.HexNumber) * 17 / 255f;
            return int.Parse(rgba.AsSpan(index * 2, 2), NumberStyles.HexNumber) / 255f;
        }
        return new Color(Channel(0), Channel(1), Channel(2), hasAlpha ? Channel(3) : 1f);
    }

    public static bool HtmlIsValid(string color)
    {
        if (color.StartsWith('#'))
            color = color[1..];
        return color.Length is 3 or 4 or 6 or 8 && color.All(Uri.IsHexDigit);
    }

    /// <summary>Lower-case hex "rrggbb[aa]" without '#'.</summary>
    public readonly string ToHtml(bool includeAlpha = true)
    {
        static string Hex(float channel) => ((int)MathF.Round(Math.Clamp(channel, 0f, 1f) * 255f)).ToString("x2");
        string html = Hex(R) + Hex(G) + Hex(B);
        return includeAlpha ? html + Hex(A) : html;
    }

    public readonly Color Lerp(Color to, float weight) => new(
        Mathf.Lerp(R, to.R, weight),
        Mathf.Lerp(G, to.G, weight),
        Mathf.Lerp(B, to.B, weight),
        Mathf.Lerp(A, to.A, weight));

    public readonly bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
    public override readonly bool Equals(object obj) => obj is Color other && Equals(other);
    public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
    public override readonly string ToString() => $"({R}, {G}, {B}, {A})";
}
