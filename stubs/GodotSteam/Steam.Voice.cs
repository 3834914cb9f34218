// Stand-in for the GodotSteam bindings: voice chat. No microphone reaches this client, so recording gives no data.
using System;

namespace GodotSteam;

public partial class Steam
{
    public enum VoiceResult
    {
        Ok = 0,
        NotInitialized = 1,
        NotRecording = 2,
        NoData = 3,
        BufferTooSmall = 4,
        DataCorrupted = 5,
        Restricted = 6,
    }

    private const uint VoiceSampleRate = 24000;

    private static bool _isRecordingVoice;

    public static void StartVoiceRecording()
    {
        _isRecordingVoice = _isInitialized;
    }

    public static void StopVoiceRecording()
    {
        _isRecordingVoice = false;
    }

    public static uint GetVoiceOptimalSampleRate() => VoiceSampleRate;

    /// <summary>The voice captured since the last call: "result", "written" (bytes) and "buffer".</summary>
    public static Godot.Collections.Dictionary GetVoice()
    {
        var result = !_isInitialized ? VoiceResult.NotInitialized
            : _isRecordingVoice ? VoiceResult.NoData
            : VoiceResult.NotRecording;
        return new Godot.Collections.Dictionary
        {
            ["result"] = (int)result,
            ["written"] = 0u,
            ["buffer"] = Array.Empty<byte>(),
        };
    }

    /// <summary>
    /// Decompresses voice from GetVoice to 16-bit PCM: "result", "size" and "uncompressed". This client never
    /// compresses any voice, so whatever it is given is not Steam voice: empty input has no data, the rest is corrupt.
    /// </summary>
    public static Godot.Collections.Dictionary DecompressVoice(byte[] voice, uint sampleRate, int bufferSize)
    {
        var result = voice.Length == 0 ? VoiceResult.NoData : VoiceResult.DataCorrupted;
        return new Godot.Collections.Dictionary
        {
            ["result"] = (int)result,
            ["size"] = 0,
            ["uncompressed"] = Array.Empty<byte>(),
        };
    }
}
