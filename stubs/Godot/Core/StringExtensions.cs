// Stand-in for the Godot engine's C# API: the string extension methods that are used.
using System.Text.RegularExpressions;

namespace Godot;

public static partial class StringExtensions
{
    /// <summary>Godot's string hash (djb2 over the code points).</summary>
    public static uint Hash(this string instance)
    {
        uint hash = 5381;
        for (int i = 0; i < instance.Length; i++)
        {
            int c = char.ConvertToUtf32(instance, i);
            if (char.IsHighSurrogate(instance[i]))
                i++;
            hash = (hash << 5) + hash + (uint)c;
        }
        return hash;
    }
}
