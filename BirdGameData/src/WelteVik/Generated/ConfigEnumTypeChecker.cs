/*
 * Maps each generated enum type to the config class it identifies, using a static dictionary that
 * is filled on the first IsConfigEnumType call. GetConfigTypeFromEnumType only reads that
 * dictionary, so it returns null for every type until IsConfigEnumType has run once; callers
 * needing the mapping must check a type first. Types with no entry yield null rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using WelteVikCore.Configuration;
using BirdGameData.Core;

namespace WelteVik.Generated;

public static class ConfigEnumTypeChecker
{
	/// <summary>
	/// Keyed by enum type, with the config class as the value; for example BirdSpeciesEnum maps to
	/// BirdSpecies.
	/// </summary>
	static readonly Dictionary<Type, Type> EnumTypeCache = new Dictionary<Type, Type>();
	/// <summary>
	/// Set only after every entry has been added, so later calls skip the fill and just look up the
	/// key.
	/// </summary>
	static bool HasGeneratedEnumTypeCache = false;

	public static Type? GetConfigTypeFromEnumType(Type enumType)
	{
		return EnumTypeCache.GetValueOrDefault(enumType);
	}

	/// <summary>
	/// The first call fills the cache and then answers; since Dictionary.Add throws on a duplicate
	/// key, the fill must run only once, which the flag ensures.
	/// </summary>
	public static bool IsConfigEnumType(Type type)
	{
		if(HasGeneratedEnumTypeCache)
		{
			return EnumTypeCache.ContainsKey(type);
		}
		EnumTypeCache.Add(typeof(UnknownConfigEnum), typeof(UnknownConfig));
		EnumTypeCache.Add(typeof(AchievementEnum), typeof(AchievementConfig));
		EnumTypeCache.Add(typeof(BiomeEnum), typeof(Biome));
		EnumTypeCache.Add(typeof(BirdSpeciesEnum), typeof(BirdSpecies));
		EnumTypeCache.Add(typeof(CosmeticApparelEnum), typeof(CosmeticApparel));
		EnumTypeCache.Add(typeof(CosmeticEyeEnum), typeof(CosmeticEye));
		EnumTypeCache.Add(typeof(CosmeticMouthEnum), typeof(CosmeticMouth));
		EnumTypeCache.Add(typeof(CosmeticCatalogueEnum), typeof(CosmeticPack));
		EnumTypeCache.Add(typeof(DlcEnum), typeof(DlcConfig));
		EnumTypeCache.Add(typeof(EquipmentUpgradeEnum), typeof(EquipmentUpgrade));
		EnumTypeCache.Add(typeof(EquipmentUpgradeCategoryEnum), typeof(EquipmentUpgradeCategory));
		EnumTypeCache.Add(typeof(FootstepSoundsEnum), typeof(FootstepSounds));
		EnumTypeCache.Add(typeof(ItemTypeEnum), typeof(ItemType));
		EnumTypeCache.Add(typeof(LevelEnum), typeof(Level));
		EnumTypeCache.Add(typeof(LocaleEnum), typeof(Locale));
		EnumTypeCache.Add(typeof(LocalizationIdTableEnum), typeof(LocalizationIdTable));
		EnumTypeCache.Add(typeof(LocalizationRootTableEnum), typeof(LocalizationRootTable));
		EnumTypeCache.Add(typeof(PerchPointTypeEnum), typeof(PerchPointType));
		EnumTypeCache.Add(typeof(PointOfInterestEnum), typeof(PointOfInterestConfig));
		EnumTypeCache.Add(typeof(ProgressionConfigEnum), typeof(ProgressionConfig));
		EnumTypeCache.Add(typeof(RandomizedSoundsEnum), typeof(RandomizedSounds));
		EnumTypeCache.Add(typeof(RarityEnum), typeof(Rarity));
		EnumTypeCache.Add(typeof(SeedTypeEnum), typeof(SeedType));
		// The catch-all enum maps to the base Config class.
		EnumTypeCache.Add(typeof(AnyConfigEnum), typeof(Config));
		HasGeneratedEnumTypeCache = true;

		return EnumTypeCache.ContainsKey(type);
	}
}
