// Stand-in for the Godot engine's C# API: a plain PNG writer and reader for Image (8-bit, non-interlaced).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Godot;

/// <summary>
/// Encodes an Image as PNG bytes with every row left unfiltered, and decodes PNG bytes into an
/// Image. Decoding expands palettes and keeps only the high byte of 16-bit samples. The CRC table
/// is built once and used when each chunk is written.
/// </summary>
internal static class PngCodec
{
    private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
    private static readonly uint[] CrcTable = MakeCrcTable();

    public static byte[] Encode(Image image)
    {
        Image source = image;
        byte colorType;
        switch (image.GetFormat())
        {
            case Image.Format.L8:
            case Image.Format.R8:
                colorType = 0;
                break;
            case Image.Format.La8:
                colorType = 4;
                break;
            case Image.Format.Rgb8:
                colorType = 2;
                break;
            case Image.Format.Rgba8:
                colorType = 6;
                break;
            // Every other format is written as Rgb8 in this stub, so any alpha is dropped, unlike
            // Godot, which writes an image that has alpha as RGBA.
            default:
                source = (Image)image.Duplicate();
                source.Convert(Image.Format.Rgb8);
                colorType = 2;
                break;
        }
        int width = source.GetWidth(), height = source.GetHeight();
        int pixelSize = Image.GetFormatPixelSize(source.GetFormat());
        byte[] pixels = source.GetData();

        using var output = new MemoryStream();
        output.Write(Signature);
        var header = new byte[13];
        WriteUInt32(header, 0, (uint)width);
        WriteUInt32(header, 4, (uint)height);
        header[8] = 8;
        header[9] = colorType;
        WriteChunk(output, "IHDR", header);

        using (var compressed = new MemoryStream())
        {
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, leaveOpen: true))
            {
                int stride = width * pixelSize;
                for (int y = 0; y < height; y++)
                {
                    zlib.WriteByte(0);
                    zlib.Write(pixels, y * stride, stride);
                }
            }
            WriteChunk(output, "IDAT", compressed.ToArray());
        }
        WriteChunk(output, "IEND", Array.Empty<byte>());
        return output.ToArray();
    }

    public static Error Decode(byte[] buffer, Image into)
    {
        if (buffer.Length < Signature.Length || !buffer.AsSpan(0, Signature.Length).SequenceEqual(Signature))
            return Error.FileCorrupt;
        int width = 0, height = 0, bitDepth = 0, colorType = 0, interlace = 0;
        byte[] palette = null, transparency = null;
        using var idat = new MemoryStream();
        int offset = Signature.Length;
        while (offset + 8 <= buffer.Length)
        {
            int length = (int)ReadUInt32(buffer, offset);
            string type = Encoding.ASCII.GetString(buffer, offset + 4, 4);
            int dataStart = offset + 8;
            if (dataStart + length > buffer.Length)
                return Error.FileCorrupt;
            switch (type)
            {
                case "IHDR":
                    width = (int)ReadUInt32(buffer, dataStart);
                    height = (int)ReadUInt32(buffer, dataStart + 4);
                    bitDepth = buffer[dataStart + 8];
                    colorType = buffer[dataStart + 9];
                    interlace = buffer[dataStart + 12];
                    break;
                case "PLTE":
                    palette = buffer.AsSpan(dataStart, length).ToArray();
                    break;
                case "tRNS":
                    transparency = buffer.AsSpan(dataStart, length).ToArray();
                    break;
                case "IDAT":
                    idat.Write(buffer, dataStart, length);
                    break;
            }
            offset = dataStart + length + 4;
            if (type == "IEND")
                break;
        }
        // Interlaced files and bit depths below 8 give FileUnrecognized in this stub, unlike
        // Godot, whose libpng reader loads them.
        if (width <= 0 || height <= 0 || interlace != 0 || (bitDepth != 8 && bitDepth != 16))
            return Error.FileUnrecognized;

        int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
        if (channels == 0 || (colorType == 3 && (palette == null || bitDepth != 8)))
            return Error.FileUnrecognized;
        int bytesPerPixel = channels * bitDepth / 8;
        int stride = width * bytesPerPixel;
        var raw = new byte[height * stride];
        idat.Position = 0;
        using (var zlib = new ZLibStream(idat, CompressionMode.Decompress))
        {
            var previous = new byte[stride];
            var line = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                int filter = zlib.ReadByte();
                if (filter < 0)
                    return Error.FileCorrupt;
                zlib.ReadExactly(line);
                Unfilter(filter, line, previous, bytesPerPixel);
                Buffer.BlockCopy(line, 0, raw, y * stride, stride);
                (previous, line) = (line, previous);
            }
        }

        // Down to 8 bits per channel, then to the image's format.
        var samples = new byte[width * height * channels];
        for (int i = 0; i < samples.Length; i++)
            samples[i] = bitDepth == 16 ? raw[i * 2] : raw[i];

        Image.Format format;
        byte[] data;
        if (colorType == 3)
        {
            bool hasAlpha = transparency != null;
            format = hasAlpha ? Image.Format.Rgba8 : Image.Format.Rgb8;
            int size = hasAlpha ? 4 : 3;
            data = new byte[width * height * size];
            for (int i = 0; i < width * height; i++)
            {
                int index = samples[i];
                data[i * size] = palette[index * 3];
                data[i * size + 1] = palette[index * 3 + 1];
                data[i * size + 2] = palette[index * 3 + 2];
                if (hasAlpha)
                    data[i * size + 3] = index < transparency.Length ? transparency[index] : (byte)255;
            }
        }
        else
        {
            format = colorType switch { 0 => Image.Format.L8, 4 => Image.Format.La8, 2 => Image.Format.Rgb8, _ => Image.Format.Rgba8 };
            data = samples;
        }
        into.SetData(width, height, false, format, data);
        return Error.Ok;
    }

    private static void Unfilter(int filter, byte[] line, byte[] previous, int bpp)
    {
        for (int i = 0; i < line.Length; i++)
        {
            int left = i >= bpp ? line[i - bpp] : 0;
            int up = previous[i];
            int upLeft = i >= bpp ? previous[i - bpp] : 0;
            int predictor = filter switch
            {
                1 => left,
                2 => up,
                3 => (left + up) / 2,
                4 => Paeth(left, up, upLeft),
                _ => 0,
            };
            line[i] = (byte)(line[i] + predictor);
        }
    }

    private static int Paeth(int a, int b, int c)
    {
        int p = a + b - c;
        int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
        return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
    }

    private static void WriteChunk(Stream output, string type, byte[] data)
    {
        var length = new byte[4];
        WriteUInt32(length, 0, (uint)data.Length);
        output.Write(length);
        byte[] typeBytes = Encoding.ASCII.GetBytes(type);
        output.Write(typeBytes);
        output.Write(data);
        uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu;
        var crcBytes = new byte[4];
        WriteUInt32(crcBytes, 0, crc);
        output.Write(crcBytes);
    }

    private static uint Crc(uint crc, byte[] bytes)
    {
        foreach (byte b in bytes)
            crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        return crc;
    }

    private static uint[] MakeCrcTable()
    {
        var table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            uint c = n;
            for (int k = 0; k < 8; k++)
                c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            table[n] = c;
        }
        return table;
    }

    private static void WriteUInt32(byte[] buffer, int offset, uint value)
    {
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }

    private static uint ReadUInt32(byte[] buffer, int offset) =>
        (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);
}
