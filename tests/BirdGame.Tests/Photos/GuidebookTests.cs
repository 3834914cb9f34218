/*
 * Drives the guidebook popup in a hosted game: it opens by key, turns pages by key, by the
 * previous-page button and by tab, follows a bird from a biome's index onto its bird page, and
 * closes by key. Shown captures the whole visible spread in one array, so each step is checked
 * against names and page number together.
 */
using BirdGame.Core;
using BirdGame.Guidebook;
using BirdGame.UI;
using Godot;
using WelteVik.Generated;
using Xunit;

namespace BirdGame.Tests.Photos;

public class GuidebookTests
{
    [Fact]
    public void TheGuidebookOpensAtTheCharacterPagesAndTurnsPagesByKeyButtonAndTab()
    {
        using var run = new GameRun();
        run.HostGameWithCamera();

        run.Press("guidebook");
        var book = run.Node<GuidebookUi>("/root/GameCore/PopupContainer/PopupRoot/Guidebook");
        var pages = book.GetNode<Control>("RootAspect/PagesAspect/Filler/Pages");
        // Visible page names from the left half, then the right half, then the page number label's
        // text as the last element.
        string[] Shown() => [.. pages.GetNode("Left").GetChildren().Concat(pages.GetNode("RightWithPageNumber/Right").GetChildren())
            .OfType<GuidebookPage>().Where(page => page.Visible).Select(page => page.Name.ToString()),
            pages.GetNode<Label>("RightWithPageNumber/PageNumberContainer/PageNumber").Text];

        Assert.Equal(["Character", "Inventory", "2"], Shown());
        run.Press("guidebook_next_page");
        Assert.Equal(["BiomeInfo", "BiomeIndex", "3"], Shown());
        var firstBiome = run.State.WorldState.CurrentLevel.ReadOrDefault().Biomes[0].ReadOrDefault();
        // The spread after the character pages belongs to the current level's first biome.
        Assert.Equal(firstBiome, ((GuidebookSpreadBiome)run.State.CurrentGuidebookUiState.CurrentPage).Biome);
        run.Click(book.GetPath() + "/HStack/PreviousPageButton");
        Assert.Equal(["Character", "Inventory", "2"], Shown());
        // Home, character, one per biome and the scrapbook; points of interest stay hidden without a photo of one.
        var tabs = book.GetNode("RootAspect/VStack/Spacer/HBoxContainer/TabsWrapper/Tabs").GetChildren().OfType<GuidebookTabButton>().ToList();
        Assert.Equal(3 + run.State.WorldState.CurrentLevel.ReadOrDefault().Biomes.Length, tabs.Count);
        // A bird listed in two biomes opens the page of the section whose index was clicked.
        var biomes = run.State.WorldState.CurrentLevel.ReadOrDefault().Biomes.Select(biome => biome.ReadOrDefault()).ToList();
        // Takes the first sorted species whose preferred biomes hold both the first biome and a
        // later one, paired with that later biome, so the same bird appears in two indexes.
        var (bird, second) = GameConstants.AllBirdData.AllBirdSpeciesInEntireGameSorted()
            .SelectMany(species => biomes.Skip(1).Select(biome => (species, biome)))
            .First(pair => pair.species.PreferredBiomes.Contains(biomes[0].UidAsEnum()) && pair.species.PreferredBiomes.Contains(pair.biome.UidAsEnum()));
        // Tabs run home, character, then one per biome in level order, so biome i is at 2 + i.
        run.Click(tabs[2 + biomes.IndexOf(second)].GetPath());
        var button = pages.GetNode("RightWithPageNumber/Right/BiomeIndex/VBoxContainer/ScrollContainer/Grid").GetChildren()
            .OfType<Button>().Single(cell => cell.Text == run.State.Translated(bird.BirdNameLocalized).Content);
        run.Click(button.GetPath());
        var birdPage = Assert.IsType<GuidebookSpreadBird>(run.State.CurrentGuidebookUiState.CurrentPage);
        Assert.Equal((bird, second), (birdPage.BirdSpecies, birdPage.OwningBiome));
        // The last tab is the scrapbook.
        run.Click(tabs[^1].GetPath());
        Assert.Equal("Scrapbook", Shown()[0]);
        run.Press("guidebook");
        Assert.False(run.State.PopupManager.IsPopupOpen);
    }
}
