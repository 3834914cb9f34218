/*
 * Holds debug switches and tuning values for the bird world, each tagged with a DebugValue key. It
 * also keeps one Spectator instance and a voice-range notification that outside code raises
 * through AnnounceVoiceRangeChange.
 */
using System;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public class WorldDebug : WelteVikDebugger
{
	[DebugValue("livescore")]
	public bool LiveScoreEnabled { get; set; } = false;

	/// <summary>
	/// Created once with the object and never replaced, since the property has no setter.
	/// </summary>
	public Spectator Spectator { get; } = new();

	[DebugValue("ai")]
	public bool IsBirdAIEnabled { get; set; } = true;

	[DebugValue("aispeed")]
	public float BirdAiSpeed { get; set; } = 1.0f;

	[DebugValue("showids")]
	public bool ShowIdsEnabled { get; set; } = false;

	[DebugValue("showstink")]
	public bool ShowStinkEnabled { get; set; } = false;
	
	[DebugValue("showvoicebubble")]
	public bool ShowVoiceBubbleEnabled { get; set; } = false;

	[DebugValue("logbirdserver")]
	public bool LogBirdServer { get; set; } = false;

	[DebugValue("logbirdclient")]
	public bool LogBirdClient { get; set; } = false;

	[DebugValue("headlayering")]
	public bool HeadLayeringEnabled { get; set; } = true;

	/// <summary>
	/// Raised only through AnnounceVoiceRangeChange, because an event can't be invoked outside its
	/// class.
	/// </summary>
	public event Action<float> VoiceRangeChanged;

	[DebugValue("autospawn")]
	public bool AutoSpawnEnabled { get; set; } = true;

	[DebugValue("birdcount")]
	public int BirdPopulationCap { get; set; } = 60;

	[DebugValue("hidetransmitui")]
	public bool HideTransmitUi { get; set; } = false;

	public void AnnounceVoiceRangeChange(float distance)
	{
		// With no subscribers this call does nothing.
		VoiceRangeChanged?.Invoke(distance);
	}
}
