/*
 * A whistle bound to one bird species. Each primary-action press records a timestamp for an
 * achievement check, blows the whistle for that species and plays the item animation. The overlay
 * and the secondary button texture both come from the species data.
 */
using System.Collections.Generic;
using System.Linq;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.Items;

public class WhistleItem : ClientItem
{
	public BirdSpecies Species { get; }
	/// <summary>
	/// Holds press times in milliseconds, trimmed to the ten most recent.
	/// </summary>
	private readonly Queue<long> _usages = new();

	public WhistleItem(AnyConfigEnum species) : base(new CachedPackedScene<ItemOverlay>("res://Scenes/UI/WhistleUI.tscn"), new ItemId(ItemTypeEnum.Whistle, species))
	{
		Species = BirdSpeciesEnumExtensions.ReadOrDefault((BirdSpeciesEnum)species);
	}

	public override void Process(float dt, SecretInput input, Settings settings, Inventory inventory, WorldState state, GameCoreState coreState)
	{
		if (input.IsActionJustPressed(StringNameCache.PrimaryAction))
		{
			AddUsageForAchievement(coreState);
			state.ClientBlowWhistle(Species);
			state.LocalPlayerState.DoItemAnimation(this);
		}
	}

	private void AddUsageForAchievement(GameCoreState coreState)
	{
		var now = TimeUtilities.TimeNowMilliseconds();
		_usages.Enqueue(now);
		var usageRequirement = 10;
		var thresholdMilliseconds = 10000;
		// Trimming to ten means the first and last entries span exactly the latest ten presses.
		while (_usages.Count > usageRequirement)
		{
			_usages.Dequeue();
		}
		if (_usages.Count >= usageRequirement)
		{
			var firstTime = _usages.First();
			var lastTime = _usages.Last();
			// With presses at 0 ms and 9,500 ms as the oldest and newest of ten, the span is 9,500
			// < 10,000 and the achievement is tried. Each later fast press tries it again.
			if (lastTime - firstTime < thresholdMilliseconds)
			{
				coreState.Achievements.TryEarn(AchievementEnum.WhistleAbuse);
			}
		}
	}

	public override bool ShouldShowOverlay() => true;

	public override Texture2D? SecondaryButtonTexture()
	{
		var texture = Species.HeadTexture.CachedResource.GetOrLoadOrNull();
		if (texture == null)
		{
			return null;
		}

		// The region is a height-by-height square from the top-left corner, so a 256×64 head
		// texture shows only its left 64×64 cell.
		return new AtlasTexture()
		{
			Atlas = texture,
			FilterClip = true,
			Region = new Rect2(Vector2.Zero, new Vector2(texture.GetSize().Y, texture.GetSize().Y))
		};
	}
}
