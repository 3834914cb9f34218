/*
 * Builds and navigates a guidebook of sections kept in a fixed order: home, customization, one per
 * biome, points of interest, then scrapbook. Pages are never stored as one flat list; AllPages
 * flattens the visible sections on each call, so CurrentPageIndex indexes that derived sequence
 * and can shift when sections are hidden or rebuilt. The constructor creates the fixed sections
 * and scrapbook pages, and SetBiomes later rebuilds the biome and point-of-interest pages,
 * re-checks visibility and jumps to a starting page. Navigation methods move the index and raise
 * PageChanged, and a page stored by SuggestPage is applied on the next BeforeOpen if its check
 * still passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGame.DesktopUI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public class GuidebookState
{
    /// <summary>
    /// Rebuilt by SetBiomes in the order of the biomes array passed in, which sets where their
    /// pages fall in AllPages.
    /// </summary>
    private readonly List<GuidebookSectionBiome> _biomeSections = [];
    private readonly GuidebookSection _customizationSection;
    private readonly GuidebookSection _homeSection;
    private readonly GuidebookSection _pointOfInterestSection;
    private readonly SerializedGuidebook _saveFileGuidebook;
    private readonly GuidebookSection _scrapbookSection;
    private readonly CachedResource<Godot.Texture2D> _homeIcon = new("res://Art/UI/HomeIcon.png");
    private readonly CachedResource<Godot.Texture2D> _monumentIcon = new("res://Art/UI/MonumentIcon.png");
    private readonly CachedResource<Godot.Texture2D> _scrapbookIcon = new("res://Art/UI/ScissorsIcon.png");
    private readonly CachedResource<Godot.Texture2D> _shirtIcon = new("res://Art/UI/TabIcons/TabShirt.png");
    /// <summary>
    /// Pending jump set by SuggestPage and cleared by BeforeOpen whether or not it was applied.
    /// </summary>
    private PageSuggestion? _pageSuggestion;

    public GuidebookState(SerializedGuidebook saveFileGuidebook, int scrapbookLevel)
    {
        _saveFileGuidebook = saveFileGuidebook;

        var mainColor = Godot.Color.FromHtml("EDE5B4");
        var secondaryColor = Godot.Color.FromHtml("AA925C");

        List<IGuidebookSpread> homePages = [];
        _homeSection = new GuidebookSection(_homeIcon.GetOrLoadOrNull() ?? SerializationConstants.MissingTexture,
            mainColor, secondaryColor, homePages);
        _customizationSection = new GuidebookSection(
            _shirtIcon.GetOrLoadOrNull() ?? SerializationConstants.MissingTexture, mainColor,
            secondaryColor,
            []);
        // Spreads take their owning section in their constructor, so they can only be added once
        // the section exists.
        homePages.Add(new GuidebookSpreadTopLevel(_homeSection));
        _customizationSection.Pages.Add(new GuidebookSpreadCharacter(_customizationSection));

        _pointOfInterestSection = new GuidebookSection(
            _monumentIcon.GetOrLoadOrNull() ?? SerializationConstants.MissingTexture, mainColor,
            secondaryColor, []);

        List<IGuidebookSpread> scrapbookPages = [];
        _scrapbookSection = new GuidebookSection(
            _scrapbookIcon.GetOrLoadOrNull() ?? SerializationConstants.MissingTexture, mainColor,
            secondaryColor, scrapbookPages);
        // Level n gives n + 1 scrapbook pages.
        SetupScrapbookPages(scrapbookLevel);

        // No biomes are set yet, so there are no points of interest to check and this hides that
        // section until SetBiomes fills it.
        UpdateUnlockedSections();
    }

    /// <summary>
    /// Not adjusted when sections are rebuilt or hidden, and GoToPage sets it to -1 for a page that
    /// is not visible, so it may be out of range.
    /// </summary>
    public int CurrentPageIndex { get; private set; }

    public IGuidebookSpread CurrentPage
    {
        get
        {
            var pages = AllPages().ToArray();
            if (pages.IsValidIndex(CurrentPageIndex))
            {
                return pages[CurrentPageIndex];
            }

            // Out-of-range index, e.g. -1 or past the end after a rebuild, falls back to the first
            // visible page.
            return pages[0];
        }
    }

    public void SetupScrapbookPages(int scrapbookLevel)
    {
        // For example, level 0 gives one page with index 0, and level 2 gives pages 0, 1 and 2.
        var pages = scrapbookLevel + 1;
        // Clear old scrapbook pages and replace them
        _scrapbookSection.Pages.Clear();
        for (var i = 0; i < pages; i++)
        {
            _scrapbookSection.Pages.Add(new GuidebookSpreadScrapbook(_scrapbookSection, i));
        }
    }

    /// <summary>
    /// Recomputed on every call, so a section hidden or unhidden changes page numbering
    /// immediately.
    /// </summary>
    public IEnumerable<IGuidebookSpread> AllPages()
    {
        foreach (var section in AllSectionsExcludingHidden())
        {
            foreach (var page in section.Pages)
            {
                yield return page;
            }
        }
    }

    public GuidebookSection CurrentSection()
    {
        return CurrentPage.OwningSection;
    }

    public IEnumerable<GuidebookSection> AllSectionsExcludingHidden()
    {
        foreach (var section in AllSectionsIncludingHidden())
        {
            if (!section.IsHidden)
            {
                yield return section;
            }
        }
    }

    /// <summary>
    /// This order defines the page numbering used by every navigation method.
    /// </summary>
    private IEnumerable<GuidebookSection> AllSectionsIncludingHidden()
    {
        yield return _homeSection;
        yield return _customizationSection;
        foreach (var biomeSection in _biomeSections)
        {
            yield return biomeSection;
        }

        yield return _pointOfInterestSection;
        yield return _scrapbookSection;
    }

    public int PageCount()
    {
        return AllPages().Count();
    }

    public event Action? PageChanged;

    public void GoToNextPage()
    {
        // At the last page nothing changes and PageChanged is not raised.
        if (AllPages().ToArray().IsValidIndex(CurrentPageIndex + 1))
        {
            CurrentPageIndex += 1;
            PageChanged?.Invoke();
        }
    }

    public void GoToPreviousPage()
    {
        // At the first page nothing changes and PageChanged is not raised.
        if (AllPages().ToArray().IsValidIndex(CurrentPageIndex - 1))
        {
            CurrentPageIndex -= 1;
            PageChanged?.Invoke();
        }
    }

    private void GoToSpecificPage(BirdSpecies species)
    {
        // With false the search starts from the first page, so the species' first bird page in
        // section order is chosen; when one is found GoToPage also raises PageChanged, and the
        // event below fires either way.
        GoToBirdPage(species, false);
        PageChanged?.Invoke();
    }

    public GuidebookEntry? GetEntry(BirdSpeciesEnum bird, GuidebookPose pose)
    {
        return _saveFileGuidebook.GetEntry(bird, pose);
    }

    public int CountFilledEntriesForBird(BirdSpeciesEnum bird)
    {
        var filledEntries = 0;
        // For example, if two poses have entries the result is 2.
        foreach (var pose in SerializationConstants.GuidebookPoses())
        {
            var entryMaybe = GetEntry(bird, pose);
            if (entryMaybe != null)
            {
                filledEntries += 1;
            }
        }

        return filledEntries;
    }

    public bool HasFinishedPage(BirdSpeciesEnum bird)
    {
        // Finished only when every pose has an entry with exactly three stars; the first missing
        // entry or other star count returns false.
        foreach (var pose in SerializationConstants.GuidebookPoses())
        {
            var entryMaybe = GetEntry(bird, pose);
            if (entryMaybe == null)
            {
                return false;
            }

            if (entryMaybe.Value.StarCount != 3)
            {
                return false;
            }
        }

        return true;
    }

    public void BeforeOpen()
    {
        // The suggestion is dropped afterwards either way, so it affects at most one opening.
        if (_pageSuggestion != null)
        {
            if (_pageSuggestion.IsStillValid())
            {
                GoToSpecificPage(_pageSuggestion.Species);
            }
        }

        _pageSuggestion = null;
    }

    public void SuggestPage(BirdSpecies species, Func<bool> isStillValid)
    {
        _pageSuggestion = new PageSuggestion(species, isStillValid);
    }

    public void SetBiomes(BiomeEnum[] biomes)
    {
        // Both are cleared first so repeated calls rebuild rather than append; the index spread is
        // always the first point-of-interest page.
        _biomeSections.Clear();
        _pointOfInterestSection.Pages.Clear();
        _pointOfInterestSection.Pages.Add(new GuidebookSpreadPointOfInterestIndex(_pointOfInterestSection));
        foreach (var biomeEnum in biomes)
        {
            var biome = biomeEnum.ReadOrDefault();
            var biomeSection = new GuidebookSectionBiome(biome);
            // The biome spread comes first, then one bird spread per species whose preferred
            // biomes include this one, in sorted order; a species preferring two set biomes gets a
            // page in each.
            biomeSection.Pages.Add(new GuidebookSpreadBiome(biome, biomeSection));

            foreach (var bird in GameConstants.AllBirdData.AllBirdSpeciesInEntireGameSorted())
            {
                if (bird.PreferredBiomes.Contains(biomeEnum))
                {
                    biomeSection.Pages.Add(new GuidebookSpreadBird(bird, biome, biomeSection));
                }
            }

            // Added before the loop below because GetPointsOfInterestsForAllBiomes reads
            // _biomeSections, so this biome's points of interest are found only once its section
            // is in the list.
            _biomeSections.Add(biomeSection);

            foreach (var pointOfInterestConfig in GetPointsOfInterestsForAllBiomes())
            {
                if (pointOfInterestConfig.Biome == biomeEnum)
                {
                    _pointOfInterestSection.Pages.Add(
                        new GuidebookSpreadPointOfInterest(_pointOfInterestSection, pointOfInterestConfig));
                }
            }
        }

        // Visibility is settled first so SetStartingPage counts only the sections that will
        // actually show.
        UpdateUnlockedSections();
        SetStartingPage();
    }

    private void SetStartingPage()
    {
        var sections = AllSectionsExcludingHidden().ToArray();
        // Index 1 is the second visible section, which follows home in the fixed order; with fewer
        // than two visible sections the current page is left alone.
        if (sections.IsValidIndex(1))
        {
            GoToPage(sections[1].PrimaryPage!);
        }
    }

    public IEnumerable<PointOfInterestConfig> GetPointsOfInterestsForAllBiomes()
    {
        // Uses the biomes currently set, so before SetBiomes this yields nothing.
        var allBiomes = _biomeSections.Select(a => a.Biome);
        foreach (var biome in allBiomes)
        {
            foreach (var pointOfInterestConfig in GetPointsOfInterestsForBiome(biome))
            {
                yield return pointOfInterestConfig;
            }
        }
    }

    private IEnumerable<PointOfInterestConfig> GetPointsOfInterestsForBiome(BiomeEnum biome)
    {
        // Fetches all point-of-interest configs on every call and keeps those for this biome.
        return ConfigServer.Instance.GetAllInstancesOfType<PointOfInterestConfig>()
            .Where(pointOfInterest => pointOfInterest.Biome == biome);
    }

    public void GoToPage(IGuidebookSpread page)
    {
        if (page != null)
        {
            // A page that is not in the visible list gives -1, which CurrentPage then treats as
            // the first page.
            var index = AllPages().ToList().IndexOf(page);
            CurrentPageIndex = index;
            PageChanged?.Invoke();
        }
    }

    public void GoToBiomePage(Biome biome)
    {
        foreach (var page in AllPages())
        {
            // The first matching biome page wins; with no match nothing changes and no event is
            // raised.
            if (page is GuidebookSpreadBiome biomePage && biomePage.Biome == biome)
            {
                GoToPage(page);
                return;
            }
        }
    }

    public void GoToBirdPage(BirdSpecies birdSpecies, bool startAfterCurrent)
    {
        // With startAfterCurrent, matches at or before the current page are skipped, so repeated
        // calls step through one species' pages in each biome.
        var shouldSearch = !startAfterCurrent;

        // For example, if a species has pages in biomes A and B and the current page is its A
        // page, startAfterCurrent skips A and lands on B; from B nothing further matches and the
        // search does not wrap.
        foreach (var page in AllPages())
        {
            if (page == CurrentPage)
            {
                shouldSearch = true;
                if (startAfterCurrent)
                {
                    continue;
                }
            }

            if (shouldSearch)
            {
                if (page is GuidebookSpreadBird birdPage && birdPage.BirdSpecies == birdSpecies)
                {
                    GoToPage(page);
                    return;
                }
            }
        }
    }

    public void GoToPointOfInterestPage(PointOfInterestConfig pointOfInterestConfig)
    {
        foreach (var page in AllPages())
        {
            if (page is GuidebookSpreadPointOfInterest pointOfInterestPage &&
                pointOfInterestPage.PointOfInterest == pointOfInterestConfig)
            {
                GoToPage(page);
                return;
            }
        }
    }

    public void UpdateUnlockedSections()
    {
        // Point of Interest -> Hide if none exist to unlock
        _pointOfInterestSection.IsHidden = true;
        // The section is hidden on every call and unhidden once any point of interest in the set
        // biomes has a saved photo, so it can also become hidden again.
        foreach (var pointOfInterestConfig in GetPointsOfInterestsForAllBiomes())
        {
            if (_saveFileGuidebook.HasPointOfInterestPhoto(pointOfInterestConfig.UidAsEnum()))
            {
                // We've found one; they're unlocked!
                _pointOfInterestSection.IsHidden = false;
                break;
            }
        }
    }

    /// <summary>
    /// The species to jump to and a check run at BeforeOpen time to decide whether the jump still
    /// applies.
    /// </summary>
    private record PageSuggestion(BirdSpecies Species, Func<bool> IsStillValid);
}
