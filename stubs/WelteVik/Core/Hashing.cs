// Replaces the studio framework: a reversible 64-bit hash (lobby codes) and string-to-colour hashing for logs.
using System.Text;

namespace WelteVikCore.Core;

public static partial class Hashing
{
    private const ulong Multiplier1 = 0xFF51AFD7ED558CCDUL;
    private const ulong Multiplier2 = 0xC4CEB9FE1A85EC53UL;

    // Multiplicative inverses of the multipliers modulo 2^64.
    private const ulong InverseMultiplier1 = 0x4F74430C22A54005UL;
    private const ulong InverseMultiplier2 = 0x9CB4B2F8129337DBUL;

    /// <summary>MurmurHash3's 64-bit finaliser: a bijection, so InverseHash64 gets the value back.</summary>
    public static ulong Hash64(ulong value)
    {
        unchecked
        {
            value ^= value >> 33;
            value *= Multiplier1;
            value ^= value >> 33;
            value *= Multiplier2;
            value ^= value >> 33;
            return value;
        }
    }

    public static ulong InverseHash64(ulong hash)
    {
        unchecked
        {
            // x ^= x >> 33 is its own inverse, since the shift is at least half the width.
            hash ^= hash >> 33;
            hash *= InverseMultiplier2;
            hash ^= hash >> 33;
            hash *= InverseMultiplier1;
            hash ^= hash >> 33;
            return hash;
        }
    }

    /// <summary>FNV-1a of the UTF-8 bytes, finished with Hash64.</summary>
    private static ulong HashString(string text)
    {
        unchecked
        {
            ulong hash = 0xCBF29CE484222325UL;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                hash ^= b;
                hash *= 0x100000001B3UL;
            }

            return Hash64(hash);
        }
    }

    /// <summary>
    /// A light colour picked by the text, as "rrggbb" for BBCode [color=...] tags: the same text
    /// always gets the same colour.
    /// </summary>
    public static string HashStringToColor(string text)
    {
        ulong hash = HashString(text);
        // Each channel stays in the upper half so the text reads on a dark console.
        int r = 128 + (int)(hash & 0x7F);
        int g = 128 + (int)((hash >> 8) & 0x7F);
        int b = 128 + (int)((hash >> 16) & 0x7F);
        return $"{r:x2}{g:x2}{b:x2}";
    }
}
