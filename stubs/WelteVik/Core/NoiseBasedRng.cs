// Replaces the studio framework: a seeded, deterministic random generator built on a positional noise function.
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;

namespace WelteVikCore.Core;

/// <summary>
/// Each draw is the noise of (seed, position) and advances the position by one, so two generators
/// with the same seed give the same sequence on every machine.
/// </summary>
public partial class NoiseBasedRng
{
    private readonly uint _seed;
    private int _position;

    public NoiseBasedRng(int seed)
    {
        _seed = unchecked((uint)seed);
    }

    /// <summary>Squirrel Eiserloh's "Squirrel5" noise of a position and seed.</summary>
    private static uint Noise(int position, uint seed)
    {
        unchecked
        {
            uint bits = (uint)position;
            bits *= 0xD2A80A3F;
            bits += seed;
            bits ^= bits >> 9;
            bits += 0xA884F197;
            bits ^= bits >> 11;
            bits *= 0x6C736F4B;
            bits ^= bits >> 13;
            bits += 0xB79F3ABB;
            bits ^= bits >> 15;
            bits *= 0x1B56C4F5;
            bits ^= bits >> 17;
            return bits;
        }
    }

    public uint NextUInt() => Noise(_position++, _seed);

    /// <summary>A non-negative int.</summary>
    public int NextInt() => (int)(NextUInt() >> 1);

    /// <summary>An int from min to max, both included.</summary>
    public int NextInt(int min, int max)
    {
        if (max <= min)
        {
            return min;
        }

        ulong range = (ulong)((long)max - min + 1);
        return (int)(min + (long)(NextUInt() % range));
    }

    public byte NextByte() => (byte)(NextUInt() >> 24);

    public bool NextBool() => (NextUInt() & 0x80000000u) != 0;

    /// <summary>-1 or 1, with equal odds.</summary>
    public int NextSign() => NextBool() ? 1 : -1;

    /// <summary>A float from 0 (included) to 1 (excluded).</summary>
    public float NextFloat() => (NextUInt() >> 8) * (1f / 16777216f);

    /// <summary>A float from min to max.</summary>
    public float NextFloat(float min, float max) => min + (max - min) * NextFloat();

    /// <summary>An angle from 0 to 2π.</summary>
    public float NextRadian() => NextFloat() * MathF.PI * 2f;

    /// <summary>A fully saturated, bright color of random hue.</summary>
    public Color RandomBrightColor()
    {
        float hue = NextFloat() * 6f;
        float saturation = NextFloat(0.6f, 1f);
        int sector = (int)hue;
        float fraction = hue - sector;
        float low = 1f - saturation;
        float falling = 1f - saturation * fraction;
        float rising = 1f - saturation * (1f - fraction);
        return sector switch
        {
            0 => new Color(1f, rising, low, 1f),
            1 => new Color(falling, 1f, low, 1f),
            2 => new Color(low, 1f, rising, 1f),
            3 => new Color(low, falling, 1f, 1f),
            4 => new Color(rising, low, 1f, 1f),
            _ => new Color(1f, low, falling, 1f),
        };
    }

    /// <summary>Throws when there is nothing to pick from.</summary>
    public T GetRandomElement<T>(IEnumerable<T> elements)
    {
        var list = elements as IList<T> ?? elements.ToList();
        if (list.Count == 0)
        {
            throw new InvalidOperationException("Cannot pick a random element from an empty collection");
        }

        return list[NextInt(0, list.Count - 1)];
    }

    /// <summary>default(T) when there is nothing to pick from.</summary>
    public T? GetRandomElementOrDefault<T>(IEnumerable<T> elements)
    {
        var list = elements as IList<T> ?? elements.ToList();
        return list.Count == 0 ? default : list[NextInt(0, list.Count - 1)];
    }

    /// <summary>Fisher-Yates shuffle in place.</summary>
    public void Shuffle<T>(IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = NextInt(0, i);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}
