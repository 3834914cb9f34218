/*
 * Textures a whistle item from the bird species given by a config id. The species' stripe texture,
 * or a missing-texture fallback when the id resolves to nothing, becomes the albedo of a new
 * material.
 */
using BirdGame.Items;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.Player;

public partial class WhistleFunctional : Node3D, IItemFunctionalScene
{
	public void ApplyTexture(Texture2D texture)
	{
		var material = new StandardMaterial3D();
		material.AlbedoTexture = texture;
		// Turning off texture repeat keeps the stripe texture from tiling across the mesh.
		material.TextureRepeat = false;

		var allNodes = this.GetAllDescendants(false);
		foreach (var node in allNodes)
		{
			if (node is MeshInstance3D mesh)
			{
				// Only the first surface of each mesh is overridden, and all meshes share this one
				// material instance.
				mesh.SetSurfaceOverrideMaterial(0, material);
			}
		}
	}

	public void ApplyCombinatoricConfig(uint combinatoricConfigId)
	{
		var birdSpecies = ConfigServer.Instance.GetInstance<BirdSpecies>(combinatoricConfigId);
		var texture = birdSpecies?.StripeTexture ?? SerializationConstants.MissingTexture;
		ApplyTexture(texture);
	}
}
