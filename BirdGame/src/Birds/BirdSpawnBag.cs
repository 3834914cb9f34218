/*
 * Balances which bird species spawn next so that the live birds follow each rarity's pool share
 * and an even split across the level's biomes. SetLevel must run first: it loads the level's
 * biomes, species and rarities, computes the pool sizes and zeroes the counters. OnBirdSpawned and
 * OnBirdMigrated keep those counters in step with the birds currently present. GetNextNormalBird
 * reads the counters to pick a rarity and then a biome. GetNextShinyBird deals species from a
 * shuffled bag and refills the bag each time it runs empty.
 */
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using System.Collections.Generic;
using System.Linq;

namespace BirdGame.Birds;

public class BirdSpawnBag
{
	private readonly Dictionary<BiomeEnum, int> _currentCountOfBiome = [];
	private readonly Dictionary<RarityEnum, int> _currentCountOfRarity = [];
	/// <summary>
	/// Shuffled bag of species still to deal as shinies; it is emptied on every SetLevel.
	/// </summary>
	private readonly List<BirdSpeciesEnum> _shiniesToSpawn = [];
	
	private BiomeEnum[] _allBiomes = [];
	private BirdSpeciesEnum[] _allBirdsInLevel = [];
	private RarityEnum[] _allRarities = [];
	private int _biomeCountPerPool;
	/// <summary>
	/// Number of birds currently present: it rises on each spawn and falls on each migration.
	/// </summary>
	private int _effectiveBirdCount;
	private LevelEnum _level;
	private int _totalPoolSize = 1; // so we don't divide by zero....
	
	private bool HasLevel => _level != LevelEnum.NotSet;

	/// <summary>
	/// Draws from every species in the game, not only this level's, so it returns null when no
	/// species has both the chosen rarity and the chosen biome.
	/// </summary>
	public BirdSpeciesEnum? GetNextNormalBird()
	{
		var allBirds = GameConstants.AllBirdData.AllBirdSpeciesInEntireGameSorted();
		if (allBirds.Length == 0)
		{
			return null;
		}

		var desiredRarity = ChooseNextRarity();
		if (desiredRarity == RarityEnum.NotSet)
		{
			return null;
		}

		var desiredBiome = ChooseNextBiome();
		if (desiredBiome == BiomeEnum.NotSet)
		{
			return null;
		}

		var birdsOfRarity = allBirds.Where(a => a.Rarity == desiredRarity);
		birdsOfRarity = birdsOfRarity.Where(a => a.PreferredBiomes.Contains(desiredBiome));

		var newBirdOfDesire = Global.CleanRandom.GetRandomElementOrDefault(birdsOfRarity);
		return newBirdOfDesire?.UidAsEnum();
	}

	/// <summary>
	/// A bird that prefers several biomes counts toward each of them, so biome shares can add up to
	/// more than one.
	/// </summary>
	private BiomeEnum ChooseNextBiome()
	{
		if (!HasLevel || _allBiomes.Length == 0)
		{
			return BiomeEnum.NotSet;
		}

		// With no birds present, the share would divide by zero.
		if (_effectiveBirdCount == 0)
		{
			return _allBiomes.First();
		}

		foreach (var biome in _allBiomes)
		{
			// The biome target uses integer division, so with a pool of 10 and 3 biomes each biome
			// aims for 3/10.
			var poolPercent = (float)_biomeCountPerPool / _totalPoolSize;
			var percentOfBiome = (float)_currentCountOfBiome[biome] / _effectiveBirdCount;
			if (percentOfBiome < poolPercent)
			{
				return biome;
			}
		}

		return Global.CleanRandom.GetRandomElementOrDefault(_allBiomes);
	}


	/// <summary>
	/// Rarities are sorted by ascending ScoreValue, so lower-valued rarities are filled first. With
	/// CountPerPool values 6, 3 and 1 the pool is 10: with 10 birds present and 5 of the first
	/// rarity, 0.5 &lt; 0.6 picks it again.
	/// </summary>
	private RarityEnum ChooseNextRarity()
	{
		if (_allRarities.Length == 0)
		{
			return RarityEnum.NotSet;
		}

		if (_effectiveBirdCount == 0)
		{
			return _allRarities.First();
		}

		// When every rarity is at or above its target, one is chosen at random.
		foreach (var rarity in _allRarities)
		{
			var poolPercent = (float)rarity.ReadOrDefault().CountPerPool / _totalPoolSize;
			var percentOfRarity = (float)_currentCountOfRarity[rarity] / _effectiveBirdCount;
			if (percentOfRarity < poolPercent)
			{
				return rarity;
			}
		}

		return Global.CleanRandom.GetRandomElementOrDefault(_allRarities);
	}

	public void OnBirdSpawned(BirdSpecies species)
	{
		_effectiveBirdCount++;

		// Update rarity
		var rarity = species.Rarity;
		_currentCountOfRarity.TryAdd(rarity, 0);
		// Counted even if the rarity is not in this level, though ChooseNextRarity ignores such
		// keys.
		_currentCountOfRarity[rarity]++;


		// Update every single biome that this bird preferred
		var relevantBiomesForThisBird = species.PreferredBiomes.Intersect(_allBiomes);
		foreach (var relevantBiome in relevantBiomesForThisBird)
		{
			_currentCountOfBiome.TryAdd(relevantBiome, 0);
			_currentCountOfBiome[relevantBiome]++;

			if (_currentCountOfBiome[relevantBiome] < 0)
			{
				_currentCountOfBiome[relevantBiome] = 0;
			}
		}
	}

	public void OnBirdMigrated(BirdSpecies species)
	{
		_effectiveBirdCount--;

		// Update rarity
		var rarity = species.Rarity;
		_currentCountOfRarity.TryAdd(rarity, 0);
		_currentCountOfRarity[rarity]--;
		// Floors the count at zero when a migration is reported for a rarity with no live birds.
		if (_currentCountOfRarity[rarity] < 0)
		{
			_currentCountOfRarity[rarity] = 0;
		}

		// Update every single biome that this bird preferred
		var relevantBiomesForThisBird = species.PreferredBiomes.Intersect(_allBiomes);
		foreach (var relevantBiome in relevantBiomesForThisBird)
		{
			_currentCountOfBiome.TryAdd(relevantBiome, 0);
			_currentCountOfBiome[relevantBiome]--;

			if (_currentCountOfBiome[relevantBiome] < 0)
			{
				_currentCountOfBiome[relevantBiome] = 0;
			}
		}
	}

	
	public IEnumerable<(RarityEnum, int)> CountsPerRarity()
	{
		foreach ((var a, var b) in _currentCountOfRarity)
		{
			yield return (a, b);
		}
	}

	public void SetLevel(LevelEnum level)
	{
		_level = level;
		_shiniesToSpawn.Clear();
		var birdsInLevel = GameConstants.AllBirdData.AllBirdSpeciesSortedForLevel(level).ToList();
		_allBirdsInLevel = [..birdsInLevel.Select(a => a.UidAsEnum())];

		var newBiomes = level.ReadOrDefault().Biomes;
		_allBiomes = [..newBiomes];

		var newRarities = birdsInLevel.Select(a => a.Rarity).Distinct();
		_allRarities = [..newRarities];
		// Sort by ascending value
		System.Array.Sort(_allRarities, (a, b) => a.ReadOrDefault().ScoreValue.CompareTo(b.ReadOrDefault().ScoreValue));

		
		// Sums CountPerPool over the level's rarities; this total is the denominator of every
		// target share.
		_totalPoolSize = _allRarities.Sum(a => a.ReadOrDefault().CountPerPool);
		
		foreach (var rarity in _allRarities)
		{
			// Counters are reset so that ChooseNextBiome and ChooseNextRarity find a key for each
			// entry.
			_currentCountOfRarity[rarity] = 0;
		}

		if (_allBiomes.Length > 0)
		{
			_biomeCountPerPool = _totalPoolSize / _allBiomes.Length;
		}

		foreach (var biome in _allBiomes)
		{
			_currentCountOfBiome[biome] = 0;
		}

		
	}

	public BirdSpeciesEnum GetNextShinyBird()
	{
		// Populate the "bag" now that we have the final list of birds
		if (!HasLevel)
		{
			// Only logs the error and carries on, dealing from whatever the bag holds.
			LocalClient.Error($"Attempted to spawn a shiny before biomes was set");
		}

		if (_shiniesToSpawn.Count <= 0)
		{
			FillAndShuffleShiniesList();
		}

		// Deals from the front of the bag; each species comes once per shuffle.
		var popped = _shiniesToSpawn[0];
		_shiniesToSpawn.RemoveAt(0);
		return popped;
	}

	private void FillAndShuffleShiniesList()
	{
		_shiniesToSpawn.AddRange(_allBirdsInLevel);
		Global.CleanRandom.Shuffle(_shiniesToSpawn);
	}
}
