/*
 * Keeps one apparel instance under this node for its slot, matching the cosmetics that apply to
 * it. If a PlayerController ancestor exists when the node enters the tree, it shows that player's
 * visible cosmetics and follows its CosmeticsApplied event. Otherwise it shows the save file's
 * cosmetics and reapplies them after each save. Each subscription adds its unsubscribe step to
 * _onDestroyed, which runs on exit.
 */
using Godot;
using System;
using System.Dynamic;
using System.Reflection.Metadata;
using BirdGame.Birds;
using BirdGame.Core;
using BirdGame.Player;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikCore;
using WelteVikCore.Configuration;
using WelteVikGodot.Configuration;
using WelteVikGodot.Core;
using ObjectExtensions = WelteVikCore.ObjectExtensions;

namespace BirdGame.Cosmetic;

public partial class ApparelAttachPoint : Node3D
{
	readonly ParentCore _core = new();
	readonly CachedAncestor<PlayerController> _player = new();
	
	/// <summary>
	/// Unsubscribe actions gathered in _EnterTree and run by _ExitTree, so handlers stop firing
	/// after the node leaves the tree.
	/// </summary>
	private System.Action? _onDestroyed;

	[Export] private ApparelSlot _slot;
	
	private ApparelController? _spawnedInstance;
	
	private GameCoreState CoreState => _core.State(this);

	public override void _EnterTree()
	{
		if (_player.GetOrNull(this) is { } player)
		{
			OnCosmeticsApplied(player.CurrentVisibleCosmetics);
			player.CosmeticsApplied += OnCosmeticsApplied;
			_onDestroyed += () =>
			{
				player.CosmeticsApplied -= OnCosmeticsApplied;
			};
			// Returning here keeps a player-owned point from also following the save file.
			return;
		}
		
		ShowAsLocalPlayersCosmetics();
		CoreState.SerializedState.SaveFileSaved += ShowAsLocalPlayersCosmetics;
		_onDestroyed += () =>
		{
			CoreState.SerializedState.SaveFileSaved -= ShowAsLocalPlayersCosmetics;
		};
	}

	private void ShowAsLocalPlayersCosmetics()
	{
		OnCosmeticsApplied(CoreState.SerializedState.SaveFile.Cosmetics.GetStructure());
	}

	public override void _ExitTree()
	{
		_onDestroyed?.Invoke();
	}

	private void OnCosmeticsApplied(CosmeticsStructure structure)
	{
		Apply(structure);
	}

	public void SetFromCosmeticsScreen(CosmeticsStructure structure)
	{
		Apply(structure);
	}

	private void Apply(CosmeticsStructure structure)
	{
		ApplyResource(structure.GetUidAtApparelSlot(_slot));
	}

	private void ApplyResource(CosmeticApparelEnum apparel)
	{
		var controller = ApparelController.CreateInstance(apparel);
		// The old instance and every other child are queued for freeing, so only one apparel
		// remains.
		if (IsInstanceValid(_spawnedInstance)) _spawnedInstance?.QueueFree();
		this.QueueFreeAllChildren();
		_spawnedInstance = controller;
		// The add is deferred, but _spawnedInstance is already set, so GetSpawnedInstance can
		// return a controller whose _EnterTree has not run yet and whose attach point is still
		// unset.
		CallDeferred(Node.MethodName.AddChild, controller);
	}

	public ApparelController? GetSpawnedInstance()
	{
		return _spawnedInstance;
	}
}
