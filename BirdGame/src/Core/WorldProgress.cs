/*
 * Records the biomes unlocked in this world and holds one force-field shader material per biome;
 * an unlock notifies BiomeUnlocked subscribers before being recorded.
 */
using System;
using System.Collections.Generic;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public class WorldProgress
{
	public event Action<BiomeEnum, bool> BiomeUnlocked;

	private readonly HashSet<BiomeEnum> _biomesUnlockedInThisWorld = new HashSet<BiomeEnum>();

	public void LocalUnlockBiome(BiomeEnum biome, bool isQuiet)
	{
		LocalClient.Print($"Locally unlocking {biome} {(isQuiet ? "(quietly)" : "")}");
		BiomeUnlocked?.Invoke(biome, isQuiet);
		// Added after the event fires, so handlers won't yet find the biome here; a repeat unlock
		// fires again but stays one entry.
		_biomesUnlockedInThisWorld.Add(biome);
	}

	public IEnumerable<BiomeEnum> BiomesUnlockedInThisWorld()
	{
		return _biomesUnlockedInThisWorld;
	}
	
	private readonly Dictionary<BiomeEnum, ShaderMaterial> _forceFieldMaterials = new();

	public void SetForceFieldMaterial(BiomeEnum biome, ShaderMaterial shaderMaterial)
	{
		_forceFieldMaterials[biome] = shaderMaterial;
	}

	public ShaderMaterial GetShaderMaterialForBiome(BiomeEnum biome)
	{
		return _forceFieldMaterials.GetValueOrDefault(biome);
	}
}
