// Stand-in for the Godot engine's C# API: WebP files for Image, through the system's libwebp (as Godot itself uses).
using System;
using System.Runtime.InteropServices;

namespace Godot;

/// <summary>
/// Passes Image pixels to libwebp's one-call encoders and decoder, and copies each native result
/// into a managed array before freeing it with WebPFree.
/// </summary>
internal static class WebpCodec
{
    private const string Library = "libwebp.so.7";

    [DllImport(Library)]
    private static extern nuint WebPEncodeRGB(byte[] rgb, int width, int height, int stride, float qualityFactor, out IntPtr output);

    [DllImport(Library)]
    private static extern nuint WebPEncodeRGBA(byte[] rgba, int width, int height, int stride, float qualityFactor, out IntPtr output);

    [DllImport(Library)]
    private static extern nuint WebPEncodeLosslessRGB(byte[] rgb, int width, int height, int stride, out IntPtr output);

    [DllImport(Library)]
    private static extern nuint WebPEncodeLosslessRGBA(byte[] rgba, int width, int height, int stride, out IntPtr output);

    [DllImport(Library)]
    private static extern IntPtr WebPDecodeRGBA(byte[] data, nuint dataSize, out int width, out int height);

    [DllImport(Library)]
    private static extern void WebPFree(IntPtr pointer);

    public static byte[] Encode(Image image, bool lossy, float quality)
    {
        Image source = image;
        if (image.GetFormat() is not (Image.Format.Rgb8 or Image.Format.Rgba8))
        {
            source = (Image)image.Duplicate();
            source.Convert(image.GetFormat() == Image.Format.La8 ? Image.Format.Rgba8 : Image.Format.Rgb8);
        }
        bool alpha = source.GetFormat() == Image.Format.Rgba8;
        int width = source.GetWidth(), height = source.GetHeight();
        int stride = width * (alpha ? 4 : 3);
        byte[] pixels = source.GetData();
        IntPtr output;
        nuint size;
        size = (lossy, alpha) switch
        {
            (true, true) => WebPEncodeRGBA(pixels, width, height, stride, quality * 100f, out output),
            (true, false) => WebPEncodeRGB(pixels, width, height, stride, quality * 100f, out output),
            (false, true) => WebPEncodeLosslessRGBA(pixels, width, height, stride, out output),
            (false, false) => WebPEncodeLosslessRGB(pixels, width, height, stride, out output),
        };
        if (size == 0)
            return Array.Empty<byte>();
        var result = new byte[(int)size];
        Marshal.Copy(output, result, 0, result.Length);
        WebPFree(output);
        return result;
    }

    /// <summary>Decodes into <paramref name="into"/>: Rgba8 when any pixel is translucent, else Rgb8.</summary>
    public static Error Decode(byte[] buffer, Image into)
    {
        if (buffer.Length == 0)
            return Error.InvalidData;
        IntPtr decoded;
        int width, height;
        decoded = WebPDecodeRGBA(buffer, (nuint)buffer.Length, out width, out height);
        if (decoded == IntPtr.Zero)
            return Error.FileCorrupt;
        var rgba = new byte[width * height * 4];
        Marshal.Copy(decoded, rgba, 0, rgba.Length);
        WebPFree(decoded);

        // This stub picks the format by scanning alpha values, unlike Godot, which picks Rgba8
        // from the file's alpha flag, so an opaque file that has an alpha channel loads as Rgba8
        // there but as Rgb8 here.
        bool opaque = true;
        for (int i = 3; i < rgba.Length && opaque; i += 4)
            opaque = rgba[i] == 255;
        if (!opaque)
        {
            into.SetData(width, height, false, Image.Format.Rgba8, rgba);
            return Error.Ok;
        }
        var rgb = new byte[width * height * 3];
        for (int i = 0, j = 0; i < rgba.Length; i += 4, j += 3)
        {
            rgb[j] = rgba[i];
            rgb[j + 1] = rgba[i + 1];
            rgb[j + 2] = rgba[i + 2];
        }
        into.SetData(width, height, false, Image.Format.Rgb8, rgb);
        return Error.Ok;
    }
}
