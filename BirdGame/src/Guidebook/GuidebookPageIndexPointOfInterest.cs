/*
 * Builds a guidebook index grid of points of interest. Initialize clears the grid, adds one header
 * row and then one row per point of interest from the current guidebook UI state. Each row is
 * filled by the column table's cell builders: a navigation button, a biome icon and a seen marker.
 * The button label and the seen marker both depend on the save file's history. The first button
 * added becomes the default focus node. Scrolling back to the top waits for the first process call
 * after Initialize.
 */
using BirdGame.Core;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Guidebook;

public partial class GuidebookPageIndexPointOfInterest : GuidebookPage
{
    private readonly CachedNode<GridContainer> _grid = new("VBoxContainer/ScrollContainer/Grid");

    private readonly CachedNode<ScrollContainer> _scrollContainer =
        new("VBoxContainer/ScrollContainer");

    private Button _firstButton;

    /// <summary>
    /// Each entry adds one header cell and one cell per row, in left-to-right column order. The
    /// grid stays aligned only while each delegate adds exactly one child to Grid.
    /// </summary>
    private readonly Column[] _columns =
    [
        new(
            self => { self.AddEmptyCell(); },
            (self, pointOfInterest) => { self.AddPointOfInterestButton(pointOfInterest); }),
        new(
            self => { self.AddEmptyCell(); },
            (self, pointOfInterest) => { self.AddBiomeCell(pointOfInterest); }),
        new(
            self => { self.AddEmptyCell(); },
            (self, pointOfInterest) => { self.AddSeenCell(pointOfInterest); }),
    ];

    /// <summary>
    /// The delegates take the page as a parameter because an instance field initializer cannot
    /// reference this.
    /// </summary>
    private readonly record struct Column(
        System.Action<GuidebookPageIndexPointOfInterest> AddHeader,
        System.Action<GuidebookPageIndexPointOfInterest, PointOfInterestConfig> AddCell
    );

    private GridContainer Grid => _grid.Get(this);

    /// <summary>
    /// The empty Control only fills one grid slot, so the header row has one cell per column.
    /// </summary>
    private Control AddEmptyCell()
    {
        var control = new Control { };
        Grid.AddChild(control);
        return control;
    }

    private void AddBiomeCell(PointOfInterestConfig pointOfInterestConfig)
    {
        AddIconCell(pointOfInterestConfig.Biome.ReadOrDefault().Icon.Path);
    }

    private void AddSeenCell(PointOfInterestConfig pointOfInterestConfig)
    {
        var text = AddRichTextCell();

        // A seen point of interest shows the checkmark image, and any other shows a single dot.
        if (
            CoreState.SerializedState.SaveFile.History.HasSeenPointOfInterest(
                pointOfInterestConfig.UidAsEnum()
            )
        )
        {
            text.AppendText(GetCheckmarkBbCode());
        }
        else
        {
            text.AppendText(".");
        }
    }

    private RichTextLabel AddIconCell(string path)
    {
        var text = AddRichTextCell();
        // The path is wrapped in a BBCode img tag that draws the icon at 32x32 with a tint colour.
        text.AppendText($"[img width=32 height=32 color=222222]{path}[/img]");
        return text;
    }

    public override void Initialize(LeftOrRight side)
    {
        // Resetting the flag makes the next _Process schedule ScrollToTop again after every
        // Initialize.
        _hasUpdatedOnce = false;
        // Following focus stays off until ScrollToTop has reset the scroll position and turns it
        // back on.
        _scrollContainer.Get(this).FollowFocus = false;
        var uiState = CoreState.CurrentGuidebookUiState;
        ClearAndAddHeader();
        foreach (var pointOfInterest in uiState.GetPointsOfInterestsForAllBiomes())
        {
            AddRow(pointOfInterest);
        }
    }

    private bool _hasUpdatedOnce;

    public override void _Process(double delta)
    {
        if (!_hasUpdatedOnce)
        {
            // CallDeferred runs ScrollToTop later, after the rows built in Initialize are in the
            // grid. The flag limits this to once per Initialize.
            this.CallDeferred(nameof(ScrollToTop));
            _hasUpdatedOnce = true;
        }
    }

    private void ScrollToTop()
    {
        _scrollContainer.Get(this).SetVScroll(0);
        _scrollContainer.Get(this).FollowFocus = true;
    }

    private void ClearAndAddHeader()
    {
        Grid.QueueFreeAllChildren();
        // The field is cleared so that the first button of the rebuilt grid becomes the focus
        // target.
        _firstButton = null;
        foreach (var (addHeader, _) in _columns)
        {
            addHeader(this);
        }
    }

    private void AddRow(PointOfInterestConfig pointOfInterest)
    {
        foreach (var (_, addCell) in _columns)
        {
            addCell(this, pointOfInterest);
        }
    }

    private Button AddPointOfInterestButton(PointOfInterestConfig pointOfInterestConfig)
    {
        var button = new Button();
        button.Pressed += () =>
        {
            // The lambda captures this row's config, so each button opens its own point of
            // interest page.
            CoreState.CurrentGuidebookUiState.GoToPointOfInterestPage(pointOfInterestConfig);
        };
        button.CustomMinimumSize = new Vector2(200, 0);
        if (
            CoreState.SerializedState.SaveFile.History.HasSeenPointOfInterest(
                pointOfInterestConfig.UidAsEnum()
            )
        )
        {
            button.Text = CoreState.Translated(pointOfInterestConfig.Name);
        }
        else
        {
            // An unseen point of interest gets a shared localized placeholder name instead of its
            // own name.
            button.Text = CoreState.TranslatedFromId(
                LocalizationTableIds.Tables_PointOfInterestBiomes_Unseen_name
            );
        }
        button.TextOverrunBehavior = TextServer.OverrunBehavior.TrimEllipsis;
        button.SizeFlagsHorizontal = SizeFlags.Fill | SizeFlags.Expand;
        // _firstButton is null right after ClearAndAddHeader, so the first button added after a
        // clear is kept.
        if (!_firstButton.IsValid())
        {
            _firstButton = button;
        }
        Grid.AddChild(button);
        return button;
    }

    private RichTextLabel AddRichTextCell()
    {
        // BBCode is enabled so the img tags render. FocusMode None keeps focus navigation on the
        // buttons only.
        var label = new RichTextLabel
        {
            FitContent = true,
            ScrollActive = false,
            AutowrapMode = TextServer.AutowrapMode.Off,
            HorizontalAlignment = HorizontalAlignment.Center,
            BbcodeEnabled = true,
            FocusMode = FocusModeEnum.None,
        };
        Grid.AddChild(label);
        return label;
    }

    private static string GetCheckmarkBbCode()
    {
        return "[img width=32 height=32 color=222222]res://Art/UI/IconYesWhite.png[/img]";
    }

    public override Control GetDefaultFocusNode()
    {
        // This returns null when the grid holds no points of interest.
        return _firstButton;
    }
}
