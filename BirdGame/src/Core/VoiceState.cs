/*
 * Keeps voice chat state: a manual recording flag, per-channel pending sample totals for a debug
 * view and an event that passes local compressed voice buffers to subscribers.
 * AddPendingSampleCount adds to the totals, DecrementPendingSamples decays them and
 * GetDebugInformation reads them out.
 */
namespace BirdGame.Core;

using System;
using System.Collections.Generic;

public class VoiceState
{
    public bool IsManuallyRecording { get; set; }

    private readonly Dictionary<string, int> _debugSampleLengths = new();

    public event Action<byte[]>? LocalVoiceRecorded;
    
    public void AddPendingSampleCount(int steamChannel, int samples)
    {
        var key = steamChannel.ToString();
        // Seeding zero lets the += work on a channel's first sample, so calls adding 100 then 50
        // on channel 3 leave "3" at 150.
        _debugSampleLengths.TryAdd(key, 0);
        _debugSampleLengths[key] += samples;
    }
    
    public void ClearDebugInformation() => _debugSampleLengths.Clear();
    
    public IEnumerable<(string channel, float pendingSamples)> GetDebugInformation()
    {
        foreach (var (channel, sampleLength) in _debugSampleLengths)
        {
            yield return (channel, sampleLength);
        }
    }

    public void DecrementPendingSamples()
    {
        // Integer division truncates, so 7 becomes 3, then 1, then 0.
        foreach (var (channel, _) in _debugSampleLengths)
        {
            // Gradually decrement the number of pending samples to visualize the user
            // is no longer talking.
            _debugSampleLengths[channel] /= 2;
        }
    }

    public void RecordLocalVoice(byte[] compressedVoiceBuffer)
    {
        LocalVoiceRecorded?.Invoke(compressedVoiceBuffer);
    }
}
