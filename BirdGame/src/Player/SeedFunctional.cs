/*
 * Skins a seed item from a SeedType config by applying the type's bag texture to the first
 * descendant mesh and its particle texture to the first descendant particle emitter.
 */
using BirdGame.Items;
using BirdGameData.Core;
using Godot;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.Player;

public partial class SeedFunctional : Node3D, IItemFunctionalScene
{
	public void ApplySeedType(SeedType seedType)
	{
		var meshInstance3D = this.FindInDescendants<MeshInstance3D>();
		seedType.ApplyBagTextureToMesh(meshInstance3D);
		var emitter = this.FindInDescendants<GpuParticles3D>();
		seedType.ApplyParticleTextureToEmitter(emitter);
	}

	public void ApplyCombinatoricConfig(uint combinatoricConfigId)
	{
		var seedType = ConfigServer.Instance.GetInstance<SeedType>(combinatoricConfigId);
		// An id that resolves to no seed type leaves the scene unchanged.
		if (seedType != null)
		{
			ApplySeedType(seedType);
		}
	}
}
