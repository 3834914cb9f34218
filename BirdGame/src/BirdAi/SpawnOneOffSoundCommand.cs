using System;
using System.Runtime.CompilerServices;
using System.Text;
using BirdGame.Core;
using Godot;
using WelteVikCore.Core;

namespace BirdGame.BirdAi;

/// <summary>
/// Plays a sound resource once at a position, on every peer. Commands travel as their raw bytes,
/// so the path is kept in a fixed-size UTF-8 buffer rather than as a string reference.
/// </summary>
public struct SpawnOneOffSoundCommand : IWorldCommand
{
    public const int MaxSoundPathBytes = 256;

    public Vector3 Position;
    private SoundPathBytes _soundPath;
    private int _soundPathLength;

    /// <summary>
    /// The res:// path of the sound; at most MaxSoundPathBytes bytes of UTF-8.
    /// </summary>
    public string SoundPath
    {
        readonly get => Encoding.UTF8.GetString(((ReadOnlySpan<byte>)_soundPath)[.._soundPathLength]);
        init
        {
            if (Encoding.UTF8.GetByteCount(value) > MaxSoundPathBytes)
            {
                throw new ArgumentException($"Sound path is longer than {MaxSoundPathBytes} bytes: {value}");
            }

            _soundPathLength = Encoding.UTF8.GetBytes(value, _soundPath);
        }
    }

    public WorldCommandType CommandType() => WorldCommandType.PlayOneOffSound;

    public bool ShouldExecuteForEveryone() => true;

    public void Execute(WorldState state)
    {
        state.BirdAiClient.SpawnOneOffSoundPlayer(Position, SoundPath);
    }

    public NoiseBasedRng Random() => new(0);

    [InlineArray(MaxSoundPathBytes)]
    private struct SoundPathBytes
    {
        private byte _element;
    }
}
