/*
 * Collects its direct AudioStreamPlayer3D children when ready and hands them out one at a time in
 * child order, going back to the first after the last.
 */
using Godot;
using System.Collections.Generic;

namespace BirdGame.Core;

public partial class RoundRobinSoundPlayer3D : Node3D
{
	private readonly List<AudioStreamPlayer3D> _audioPlayers = new();

	private int _index;

	public override void _Ready()
	{
		foreach (var c in GetChildren())
		{
			if (c is AudioStreamPlayer3D audioStreamPlayer)
			{
				_audioPlayers.Add(audioStreamPlayer);
			}
		}
	}

	public AudioStreamPlayer3D GetNext()
	{
		var p = _audioPlayers[_index];
		_index++;
		// Wraps the index, so with 3 players successive calls return players 0, 1, 2, 0.
		_index %= _audioPlayers.Count;
		return p;
	}
}
