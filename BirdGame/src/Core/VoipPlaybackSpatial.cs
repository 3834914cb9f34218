/*
 * Plays voice positionally in 3D. Samples arrive already decoded through PushSamples and are
 * queued, then each physics tick VoipPlayback.PlayPendingAudio moves them into the generator under
 * the same buffer limit. Setup must run first to get the generator playback.
 */
using System.Collections.Concurrent;
using WelteVikGodot.Core;
using Godot;

namespace BirdGame.Core;

public partial class VoipPlaybackSpatial : AudioStreamPlayer3D
{
	private readonly ConcurrentQueue<float[]> _pendingSamples = new ConcurrentQueue<float[]>();
	private AudioStreamGeneratorPlayback _localPlayback;
	private uint _sampleRate;
	private readonly ParentWorldOwner _parentWorldOwner = new ();
	private WorldState State => _parentWorldOwner.State(this);

	public void Setup()
	{
		_sampleRate = SteamWrapper.Instance.GetVoiceOptimalSampleRate();
        Play();
        
        _localPlayback = GetStreamPlayback() as AudioStreamGeneratorPlayback;

        if (_localPlayback == null)
        {
            LocalClient.Error($"{Name} does not have an AudioStreamGeneratorPlayback");
        }
	}
	
	public override void _PhysicsProcess(double delta)
	{
		VoipPlayback.PlayPendingAudio(_localPlayback, _pendingSamples, _sampleRate);
	}

	public override void _EnterTree()
	{
		State.Debug.VoiceRangeChanged += OnVoiceRangeChange;
	}

	public override void _ExitTree()
	{
		State.Debug.VoiceRangeChanged -= OnVoiceRangeChange;
	}
	
	private void OnVoiceRangeChange(float range)
	{
		// The debug voice range drives UnitSize, so larger values keep the voice audible farther
		// away.
		UnitSize = range;
	}

	public void PushSamples(float[] samples)
	{
		// Samples are queued as given and are only turned into stereo when they are played.
		_pendingSamples.Enqueue(samples);
	}
}
