// Stand-in for the Godot engine's C# API: audio streams and playbacks. Nothing is heard; a playback's frames
// drain at its mix rate as a real one would.
using System.Diagnostics;

namespace Godot;

/// <summary>A sound. A plain AudioStream (what missing sound loads as) is silent and zero seconds long.</summary>
public partial class AudioStream : Resource
{
    public virtual double GetLength() => 0;

    /// <summary>Generators play until stopped.</summary>
    internal virtual bool IsEndless => false;

    internal virtual AudioStreamPlayback CreatePlayback() => new AudioStreamPlayback();
}

/// <summary>A stream whose frames are pushed by code while it plays.</summary>
public partial class AudioStreamGenerator : AudioStream
{
    public float MixRate { get; set; } = 44100f;

    /// <summary>Seconds of audio the playback can hold.</summary>
    public float BufferLength { get; set; } = 0.5f;

    internal override bool IsEndless => true;

    internal override AudioStreamPlayback CreatePlayback() => new AudioStreamGeneratorPlayback(this);
}

public partial class AudioStreamPlayback : RefCounted
{
}

/// <summary>Holds pushed frames up to the generator's buffer length; they drain at the mix rate in real time.</summary>
public partial class AudioStreamGeneratorPlayback : AudioStreamPlayback
{
    private readonly int _capacity;
    private readonly float _mixRate;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private double _buffered;
    private double _lastDrain;

    public AudioStreamGeneratorPlayback()
        : this(new AudioStreamGenerator())
    {
    }

    internal AudioStreamGeneratorPlayback(AudioStreamGenerator generator)
    {
        _mixRate = generator.MixRate;
        _capacity = (int)(generator.MixRate * generator.BufferLength);
    }

    public int GetFramesAvailable()
    {
        Drain();
        return _capacity - (int)Math.Ceiling(_buffered);
    }

    public bool CanPushBuffer(int amount) => GetFramesAvailable() >= amount;

    /// <summary>Queues the frames; false (nothing queued) when they don't fit.</summary>
    public bool PushBuffer(Vector2[] frames)
    {
        if (!CanPushBuffer(frames.Length))
            return false;
        _buffered += frames.Length;
        return true;
    }

    private void Drain()
    {
        double now = _clock.Elapsed.TotalSeconds;
        _buffered = Math.Max(0, _buffered - (now - _lastDrain) * _mixRate);
        _lastDrain = now;
    }
}
