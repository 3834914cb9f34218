/*
 * Fills a guidebook page with a header image, a title and a star tally for whichever spread is
 * open. For a biome spread it adds up stars over every species whose preferred biomes include that
 * biome. For the top-level spread it uses the current level, or the default level's data when no
 * world is loaded, and also counts seen and shiny-seen species. Each branch clears the rich text
 * label before appending, so a repeated call replaces its text rather than adding to it.
 */
using System.Linq;
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Guidebook;

public partial class GuidebookPageBiomeInfo : GuidebookPage
{
	private readonly CachedNode<TextureRect> _headerImage = new("VBoxContainer/HeaderImage");
	private readonly CachedNode<RichTextLabel> _richTextLabel = new("VBoxContainer/RichTextLabel");
	private readonly CachedNode<Label> _titleLabel = new("VBoxContainer/Title");

	public override void Initialize(LeftOrRight side)
	{
		var ui = CoreState.CurrentGuidebookUiState;
		var richTextLabel = _richTextLabel.Get(this);
		var saveFile = CoreState.SerializedState.SaveFile;
		if (ui.CurrentPage is GuidebookSpreadBiome spreadBiome)
		{
			var biome = spreadBiome.Biome;
			_headerImage.Get(this).Texture = biome.MapTexture;
			_titleLabel.Get(this).Text = CoreState.Translated(biome.BiomeNameLocalized);
			var totalPossibleStars = 0;
			var totalObtained = 0;
			foreach (var species in GameConstants.AllBirdData.AllBirdSpeciesInEntireGameSorted())
			{
				if (species.PreferredBiomes.Contains(biome.UidAsEnum()))
				{
					// TotalPossibleStarsForBird takes no species, so each matching species adds
					// the same maximum; for example, three matching species with a maximum of 3
					// give a total of 9.
					totalPossibleStars += saveFile.Guidebook.TotalPossibleStarsForBird();
					totalObtained += saveFile.Guidebook.CountObtainedStarsForBird(species.UidAsEnum());
				}
			}
			richTextLabel.Clear();
			var icon = "[img width=24 height=24 color=000000]res://Art/Player/Book/StarOutline.png[/img]";
			richTextLabel.AppendText($"{totalObtained}{icon} / {totalPossibleStars}{icon}\n");
		}
		if (ui.CurrentPage is GuidebookSpreadTopLevel)
		{
			// A null WorldState falls back to default(LevelEnum), so the page still shows a
			// level's map and name.
			var level = (CoreState.WorldState?.CurrentLevel ?? default(LevelEnum)).ReadOrDefault();
			_headerImage.Get(this).Texture = level.MapTexture;
			_titleLabel.Get(this).Text = CoreState.Translated(level.LocalizedName);
			var totalPossibleStars = 0;
			var totalObtained = 0;
			var totalSpecies = 0;
			var seen = 0;
			var seenShiny = 0;
			foreach (var species in GameConstants.AllBirdData.AllBirdSpeciesSortedForLevel(level.UidAsEnum()))
			{
				totalPossibleStars += saveFile.Guidebook.TotalPossibleStarsForBird();
				totalObtained += saveFile.Guidebook.CountObtainedStarsForBird(species.UidAsEnum());
				totalSpecies += 1;
				if (saveFile.History.HasSeenBirdSpecies(species.UidAsEnum()))
				{
					seen += 1;
				}
				if (saveFile.History.HasSeenBirdSpeciesShiny(species.UidAsEnum()))
				{
					seenShiny += 1;
				}
			}
			richTextLabel.Clear();
			// The counts are passed already formatted as "seen / total", e.g. "4 / 12", into the
			// localized template.
			richTextLabel.AppendText(CoreState.TranslatedFromId(LocalizationTableIds.SeenBirdsCounter, seen + " / " + totalSpecies));
			richTextLabel.AppendText("\n");
			richTextLabel.AppendText(CoreState.TranslatedFromId(LocalizationTableIds.SeenShinyBirdsCounter, seenShiny + " / " + totalSpecies));
			richTextLabel.AppendText("\n");
			var icon = "[img width=24 height=24 color=000000]res://Art/Player/Book/StarOutline.png[/img]";
			richTextLabel.AppendText($"{totalObtained}{icon} / {totalPossibleStars}{icon}\n");
		}
	}

	public override Control? GetDefaultFocusNode()
	{
		// Returning null means this page offers no default focus target.
		return null;
	}
}
