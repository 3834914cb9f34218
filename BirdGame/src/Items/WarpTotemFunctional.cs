/*
 * Applies the warp totem material of the biome encoded in the config id to surface 0 of the first
 * descendant mesh found, if there is one.
 */
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Items;

public partial class WarpTotemFunctional : Node3D, IItemFunctionalScene
{
	public void ApplyCombinatoricConfig(uint combinatoricConfigId)
	{
		var biome = (BiomeEnum) combinatoricConfigId;
		this.FindInDescendants<MeshInstance3D>()?.SetSurfaceOverrideMaterial(0, biome.ReadOrDefault().WarpTotemMaterial);
	}
}
