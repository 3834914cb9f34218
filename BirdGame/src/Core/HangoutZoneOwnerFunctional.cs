/*
 * On ready, gathers every HangoutArea among this node's descendants and, when the exported flag is
 * set, queues each one for removal.
 */
using System.Collections.Generic;
using WelteVikGodot.Core;
using WelteVikCore;
using Godot;
using BirdGame.Birds;

namespace BirdGame.Core;

public partial class HangoutZoneOwnerFunctional : Node3D
{
	[Export]
	private bool _disableHangouts = false;
	
	public override void _Ready()
	{
		foreach (var child in this.GetAllDescendants())
		{
			if (child is HangoutArea area)
				_ownedHangoutArea.Add(area);
		}

		// QueueFree defers deletion, so the list still holds these nodes afterwards.
		if (_disableHangouts)
		{
			foreach (var hangout in _ownedHangoutArea)
			{
				hangout.QueueFree();
			}
		}
	}

	private readonly List<HangoutArea> _ownedHangoutArea = new();
}
