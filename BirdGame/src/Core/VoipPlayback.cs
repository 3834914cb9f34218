/*
 * Plays incoming voice audio through a Godot generator stream. Compressed packets, read from a
 * network channel each physics tick or taken from the local recording in loopback mode, are
 * decompressed into float mono samples, queued, and then pushed to the generator as stereo. Setup
 * must run before anything can be heard, because it fetches the generator playback that
 * PlayPendingAudio writes into.
 */
using System;
using Godot;
using WelteVikGodot.Core;
using System.Collections.Concurrent;

namespace BirdGame.Core;

public partial class VoipPlayback : AudioStreamPlayer
{
	private readonly ParentCore _parentCore = new ();
	private GameCoreState CoreState => _parentCore.State(this);
	private const float TargetBufferFillSeconds = 0.1f;
	public const int BufferSize = 20480;
	private readonly ConcurrentQueue<float[]> _pendingSamples = new ConcurrentQueue<float[]>();
	/// <summary>
	/// Null until Setup succeeds; PlayPendingAudio returns at once while it is null.
	/// </summary>
	private AudioStreamGeneratorPlayback _localPlayback;
	/// <summary>
	/// Setup replaces this with the voice service's optimal rate, and it also sets the buffer
	/// target: 48000 gives 4800 frames.
	/// </summary>
	private uint _sampleRate = 48000;
	public int? SteamChannel { get; set; } = null;
	public bool IsLoopback { get; set; } = false;

	/// <summary>
	/// Handlers get the same array instance that was queued for playback.
	/// </summary>
	public event Action<float[]> SamplesPushed;
	
	public void SetSteamChannel(int channel)
	{
		SteamChannel = channel;
	}
	
	public override void _EnterTree()
	{
		// Every instance subscribes, but OnLoopbackPacket only uses recordings when IsLoopback is
		// set.
		CoreState.Voice.LocalVoiceRecorded += OnLoopbackPacket;
	}
	
	public override void _ExitTree()
	{
		CoreState.Voice.LocalVoiceRecorded -= OnLoopbackPacket;
	}

	public void Setup()
	{
		_sampleRate = SteamWrapper.Instance.GetVoiceOptimalSampleRate();
        // Play comes first because the generator playback is only available once the stream is
        // playing.
        Play();
        
        _localPlayback = GetStreamPlayback() as AudioStreamGeneratorPlayback;

        if (_localPlayback == null)
        {
            LocalClient.Error($"{Name} does not have an AudioStreamGeneratorPlayback");
        }
	}

	private void OnLoopbackPacket(byte[] bytes)
	{
		if (IsLoopback)
		{
			DecompressAndEnqueueBytes(bytes);
		}
	}

	/// <summary>
	/// In loopback mode the channel is never read, and otherwise nothing is read or played until
	/// SteamChannel is set.
	/// </summary>
	public override void _PhysicsProcess(double delta)
	{
		if (IsLoopback)
		{
			PlayPendingAudio(_localPlayback, _pendingSamples, _sampleRate);
		}
		else
		{
			if (SteamChannel.HasValue)
			{
				var packets = SteamWrapper.Instance.ReadAvailablePackets(SteamChannel.Value);
				if (packets.HasValue)
				{
					if (CoreState.Debug.ShowConnection)
					{
						// The packet size is recorded only for the connection debug display.
						CoreState.Voice.AddPendingSampleCount(SteamChannel.Value, (int) packets.Value.PacketSize);
					}
					DecompressAndEnqueueBytes(packets.Value.Data);
				}
                PlayPendingAudio(_localPlayback, _pendingSamples, _sampleRate);
			}
		}
	}

	private void DecompressAndEnqueueBytes(byte[] bytes)
	{
		var uncompressedVoipResponse = SteamWrapper.Instance.DecompressBytes(bytes, _sampleRate);
		// Packets that fail to decompress are dropped.
		if (uncompressedVoipResponse == null) return;
		EnqueueBytes(uncompressedVoipResponse.Value);
	}

	private void EnqueueBytes(SteamWrapper.UncompressedVoipResponse uncompressedVoipResponse)
	{
		var monoSamples = uncompressedVoipResponse.ConvertFromPcm16ToFloat();
        _pendingSamples.Enqueue(monoSamples);
        SamplesPushed?.Invoke(monoSamples);
	}

	public static void PlayPendingAudio(AudioStreamGeneratorPlayback localPlayback, ConcurrentQueue<float[]> pendingSamples, uint sampleRate)
	{
		if (localPlayback == null) return;
        // Chunks are pushed only while the generator has more than targetSampleCount free frames.
        // At 48000 Hz pushing stops once free space falls to 4800 frames or fewer, and the
        // remaining chunks wait for a later tick.
        var targetSampleCount = (int) (TargetBufferFillSeconds * sampleRate);
        var framesAvailable = localPlayback.GetFramesAvailable();
        while (targetSampleCount < framesAvailable && pendingSamples.TryDequeue(out var monoSamples))
        {
            var stereoData = new Vector2[monoSamples.Length];
            for (var i = 0; i < monoSamples.Length; i++)
            {
	            float sample = monoSamples[i];
	            // Each mono sample is copied to both the left and right channels.
	            stereoData[i] = new Vector2(sample, sample);
            }

            localPlayback.PushBuffer(stereoData);
            framesAvailable = localPlayback.GetFramesAvailable();
        }
	}
}
