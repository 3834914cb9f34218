// Replaces the studio framework: turns unmanaged structs into their raw bytes and back (network packets).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WelteVikCore.Core;

public static partial class ByteMarshaller
{
    /// <summary>The struct's bytes as they lie in memory, so both ends must run the same layout.</summary>
    public static byte[] ToBytes<T>(this T value) where T : unmanaged
    {
        return MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref value, 1)).ToArray();
    }

    /// <summary>Rebuilds a struct from bytes made by ToBytes; throws when there are too few bytes.</summary>
    public static T FromBytes<T>(this byte[] bytes) where T : unmanaged
    {
        int size = Unsafe.SizeOf<T>();
        if (bytes.Length < size)
        {
            throw new ArgumentException($"{bytes.Length} bytes is too few for {typeof(T).Name} ({size} bytes)");
        }

        return MemoryMarshal.Read<T>(bytes);
    }
}
