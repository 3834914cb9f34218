/*
 * Shows the guidebook as a two-page spread: it reads the current spread type from
 * CoreState.CurrentGuidebookUiState and makes one matching page node visible on each side, hiding
 * the other pages there. The on-screen buttons, the page input actions and a QuickPager for held
 * input all call the state's next and previous page methods. While the popup is open, the state's
 * PageChanged event redraws the spread with a page sound, and changes to the saved guidebook data
 * redraw it silently. The popup starts hidden, its opening animation is built in a deferred call,
 * and each frame advances that tween and refreshes the page buttons.
 */
using System.Collections.Generic;
using BirdGame.Core;
using BirdGame.Guidebook;
using BirdGameData.Core;
using ExTween;
using ExTween.Tweens;
using Godot;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;
using WelteVikGodot.Tweenables;
using TweenableVector2 = WelteVikGodot.Tweenables.TweenableVector2;

namespace BirdGame.UI;

public partial class GuidebookUi : PopupController, ITooltipOwner
{
    /// <summary>
    /// SetPage shows a node only if it is a direct child of the container it is given, so every
    /// left-side field must point under Pages/Left and every right-side field under
    /// RightWithPageNumber/Right.
    /// </summary>
    private readonly CachedNode<GuidebookPageBirdInfo> _birdInfoRight = new CachedNode<GuidebookPageBirdInfo>("RootAspect/PagesAspect/Filler/Pages/RightWithPageNumber/Right/BirdInfo");
    private readonly CachedNode<GuidebookPageScrapbook> _scrapbookLeft = new CachedNode<GuidebookPageScrapbook>("RootAspect/PagesAspect/Filler/Pages/Left/Scrapbook");
    private readonly CachedNode<GuidebookPageScrapbook> _scrapbookRight = new CachedNode<GuidebookPageScrapbook>("RootAspect/PagesAspect/Filler/Pages/RightWithPageNumber/Right/Scrapbook");
    private readonly CachedNode<GuidebookPageIndex> _fullIndexRight = new CachedNode<GuidebookPageIndex>("RootAspect/PagesAspect/Filler/Pages/RightWithPageNumber/Right/FullIndex");
    private readonly CachedNode<GuidebookPageIndex> _biomeIndexPageRight = new CachedNode<GuidebookPageIndex>("RootAspect/PagesAspect/Filler/Pages/RightWithPageNumber/Right/BiomeIndex");
    private readonly CachedNode<GuidebookPageScoredPhotos> _scoredPhotosPageLeft = new CachedNode<GuidebookPageScoredPhotos>("RootAspect/PagesAspect/Filler/Pages/Left/ScoredPhotos");
    private readonly CachedNode<GuidebookPageBiomeInfo> _biomeInfoLeft = new CachedNode<GuidebookPageBiomeInfo>("RootAspect/PagesAspect/Filler/Pages/Left/BiomeInfo");
    private readonly CachedNode<GuidebookPageInventory> _inventoryPageRight = new CachedNode<GuidebookPageInventory>("RootAspect/PagesAspect/Filler/Pages/RightWithPageNumber/Right/Inventory");
    private readonly CachedNode<GuidebookPagePointOfInterestPhoto> _pointOfInterestPhoto = new CachedNode<GuidebookPagePointOfInterestPhoto>("RootAspect/PagesAspect/Filler/Pages/Left/PointOfInterestPhoto");
    private readonly CachedNode<GuidebookPagePointOfInterestInfo> _pointOfInterestInfo = new CachedNode<GuidebookPagePointOfInterestInfo>("RootAspect/PagesAspect/Filler/Pages/RightWithPageNumber/Right/PointOfInterestInfo");
    private readonly CachedNode<GuidebookPageCharacter> _characterPageLeft = new CachedNode<GuidebookPageCharacter>("RootAspect/PagesAspect/Filler/Pages/Left/Character");
    private readonly CachedNode<GuidebookPageIndexPointOfInterestInfo> _pointOfInterestIndexLeft = new CachedNode<GuidebookPageIndexPointOfInterestInfo>("RootAspect/PagesAspect/Filler/Pages/Left/PointOfInterestIndexInfo");
    private readonly CachedNode<GuidebookPageIndexPointOfInterest> _pointOfInterestIndexRight = new CachedNode<GuidebookPageIndexPointOfInterest>("RootAspect/PagesAspect/Filler/Pages/RightWithPageNumber/Right/PointOfInterestIndex");
    private readonly CachedPackedScene<CameraRollPopup> _cameraRollPopup = new CachedPackedScene<CameraRollPopup>("res://Scenes/UI/CameraRollPopup.tscn");
    private readonly CachedNode<GuidebookTabsContainer> _guidebookTabs = new CachedNode<GuidebookTabsContainer>("RootAspect/VStack/Spacer/HBoxContainer/TabsWrapper/Tabs");
    private readonly CachedNode<AudioStreamPlayer> _pageSound = new CachedNode<AudioStreamPlayer>("PageSound");

    private readonly CachedNode<Button> _cameraRollButton = new CachedNode<Button>("CameraRollButton");
    private readonly CachedNode<Control> _focusSink = new CachedNode<Control>("FocusSink");
    /// <summary>
    /// Gets its callbacks in _Ready, its held direction from AfterUnhandledInput, and its time step
    /// from AfterProcess.
    /// </summary>
    private readonly QuickPager _quickPager = new QuickPager();

    private readonly CachedNode<Control> _root = new CachedNode<Control>("RootAspect");
    private readonly CachedNode<Control> _leftRoot = new CachedNode<Control>("RootAspect/PagesAspect/Filler/Pages/Left");
    private readonly CachedNode<Control> _rightRoot = new CachedNode<Control>("RootAspect/PagesAspect/Filler/Pages/RightWithPageNumber/Right");
    private readonly CachedNode<Label> _pageNumber = new CachedNode<Label>("RootAspect/PagesAspect/Filler/Pages/RightWithPageNumber/PageNumberContainer/PageNumber");
    private readonly CachedNode<Button> _nextPageButton = new CachedNode<Button>("HStack/NextPageButton");
    private readonly CachedNode<Button> _previousPageButton = new CachedNode<Button>("HStack/PreviousPageButton");

    private readonly CachedNode<SecretTooltip> _tooltip = new CachedNode<SecretTooltip>("Tooltip");

    /// <summary>
    /// Filled once by SetupAnimation and advanced each frame in AfterProcess through
    /// UpdateAndClearIfDone.
    /// </summary>
    private readonly SequenceTween _tween = new SequenceTween();

    private WorldState State => CoreState.WorldState;
    private Control Root => _root.Get(this);
    private Control RightRoot => _rightRoot.Get(this);
    private Control LeftRoot => _leftRoot.Get(this);
    public SecretTooltip Tooltip => _tooltip.Get(this);

    /// <summary>
    /// Forwards ITooltipOwner requests to the SecretTooltip child node.
    /// </summary>
    public void RequestTooltip(Rect2Provider position, string richText)
    {
        _tooltip.Get(this).SetTextAndPosition(position, richText);
    }

    public override void _Ready()
    {
        // Method group conversion binds these delegates to the state object that is current when
        // _Ready runs.
        _quickPager.SetCallbacks(
            CoreState.CurrentGuidebookUiState.GoToPreviousPage,
            CoreState.CurrentGuidebookUiState.GoToNextPage
        );

        _nextPageButton.Get(this).Pressed += CoreState.CurrentGuidebookUiState.GoToNextPage;
        _previousPageButton.Get(this).Pressed += CoreState.CurrentGuidebookUiState.GoToPreviousPage;
        _cameraRollButton.Get(this).Pressed += OpenCameraRoll;

        // The provider is evaluated on demand and yields a default (zero) rect once the right page
        // container is no longer a valid node.
        _guidebookTabs.Get(this).Initialize(new Rect2Provider(() => RightRoot.IsValid() ? RightRoot.GetGlobalRect() : default));

        // Draws the first spread without sound, before the popup has subscribed to any events.
        UpdateVisuals(false);

        Visible = false;
        // Deferred so that the centered position SetupAnimation records is read after _Ready has
        // returned rather than during it.
        CallDeferred("SetupAnimation");
    }

    private void OpenCameraRoll()
    {
        // Opens the camera roll as a popup from this one, passing the button along, and starts it
        // in the AnyPhoto context.
        CoreState.PopupManager
            .OpenPopup(_cameraRollPopup, this, _cameraRollButton.Get(this))
            .Initialize(PhotoDetailContext.AnyPhoto);
    }

    private void SetupAnimation()
    {
        // Read once and used as the resting point the animation ends on.
        Vector2 centeredPos = Root.Position;
        TweenableVector2 yTween = Root.TweenableLocalPosition();
        TweenableVector2 scaleTween = Root.TweenableScale();

        // The sequence instantly squashes the root to 0.1 width and drops it one popup height
        // below center, then runs two tracks in parallel. Position rises to 50 px above center in
        // 0.15 s and settles back in 0.15 s (0.3 s). Scale waits 0.1 s, widens to 1.1 in 0.15 s
        // and returns to 1 in 0.15 s (0.4 s).
        _tween.Add(new CallbackTween(() =>
        {
            // The pivot is set when the animation plays, so it uses Root.Size at that moment and
            // the horizontal squash stays centered.
            Root.PivotOffset = Root.Size / 2;
            Visible = true;
        }))
        .Add(scaleTween.CallbackSetTo(new Vector2(0.1f, 1f)))
        .Add(yTween.CallbackSetTo(centeredPos + new Vector2(0, Size.Y)))
        .Add(new MultiplexTween()
            .Add(new SequenceTween()
                .Add(yTween.TweenTo(centeredPos - new Vector2(0, 50), 0.15f, Ease.CubicFastSlow))
                .Add(yTween.TweenTo(centeredPos, 0.15f, Ease.CubicSlowFast))
            )
            .Add(new SequenceTween()
                .Add(new WaitSecondsTween(0.1f))
                .Add(scaleTween.TweenTo(new Vector2(1.1f, 1f), 0.15f, Ease.Linear))
                .Add(scaleTween.TweenTo(new Vector2(1f, 1f), 0.15f, Ease.Linear))
            )
        );
    }

    /// <summary>
    /// The 3D guidebook flag is touched only when a world state exists. The subscriptions here last
    /// only while the popup is open.
    /// </summary>
    protected override void OnPopupOpened()
    {
        if (State != null) State.LocalPlayerState.IsGuidebook3DModelVisible = true;
        CoreState.SerializedState.SaveFile.Guidebook.Changed += OnDataChanged;
        CoreState.CurrentGuidebookUiState.PageChanged += UpdateVisualsWithSound;
    }

    /// <summary>
    /// Unsubscribes with the same method groups, which removes the handlers added in OnPopupOpened.
    /// </summary>
    protected override void OnPopupClosed()
    {
        if (State != null) State.LocalPlayerState.IsGuidebook3DModelVisible = false;
        CoreState.SerializedState.SaveFile.Guidebook.Changed -= OnDataChanged;
        CoreState.CurrentGuidebookUiState.PageChanged -= UpdateVisualsWithSound;
    }

    /// <summary>
    /// Data changes redraw silently; only page turns play the page sound.
    /// </summary>
    private void OnDataChanged() => UpdateVisuals(false);
    private void UpdateVisualsWithSound() => UpdateVisuals(true);

    public override void AfterProcess(double delta)
    {
        _tween.UpdateAndClearIfDone((float)delta);
        
        // The page buttons are shown only while this popup is on top, so they hide while the
        // camera roll or another popup covers it.
        _nextPageButton.Get(this).Visible = CoreState.PopupManager.TopPopup == this;
        _previousPageButton.Get(this).Visible = CoreState.PopupManager.TopPopup == this;

        GuidebookState state = CoreState.CurrentGuidebookUiState;
        // Disabled at the ends: with 5 pages, index 4 disables next and index 0 disables previous.
        _nextPageButton.Get(this).Disabled = state.CurrentPageIndex == state.PageCount() - 1;
        _previousPageButton.Get(this).Disabled = state.CurrentPageIndex == 0;
        
        _quickPager.Update((float)delta);
    }

    protected override void AfterUnhandledInput(InputEvent inputEvent)
    {
        // After closing, the method still runs the page checks below for the same event.
        if (inputEvent.IsActionPressed(StringNameCache.Guidebook))
        {
            ClosePopup();
            GetViewport().SetInputAsHandled();
        }

        // Presses are summed, so if one event matched both actions the change would be 0 and no
        // page would turn, while the quick pager would keep direction 1 because that call comes
        // last.
        int pageChange = 0;
        if (inputEvent.IsActionPressed(StringNameCache.GuidebookPreviousPage))
        {
            _quickPager.SetHoldingDirection(-1);
            pageChange -= 1;
            GetViewport().SetInputAsHandled();
        }

        if (inputEvent.IsActionPressed(StringNameCache.GuidebookNextPage))
        {
            _quickPager.SetHoldingDirection(1);
            pageChange += 1;
            GetViewport().SetInputAsHandled();
        }

        // Releasing either action stops quick paging, even if the other direction is still held.
        if (inputEvent.IsActionReleased(StringNameCache.GuidebookPreviousPage) ||
            inputEvent.IsActionReleased(StringNameCache.GuidebookNextPage))
        {
            _quickPager.SetHoldingDirection(0);
        }

        GuidebookState state = CoreState.CurrentGuidebookUiState;
        if (pageChange > 0)
        {
            state.GoToNextPage();
        }

        if (pageChange < 0)
        {
            state.GoToPreviousPage();
        }
    }

    /// <summary>
    /// Left pages are checked before right ones, and the first focus node a visible page offers
    /// wins. If none offers one, focus goes to the FocusSink control.
    /// </summary>
    public override Control GetDefaultFocusNode()
    {
        IEnumerable<GuidebookPage> visiblePages = GetVisiblePages();
        foreach (GuidebookPage page in visiblePages)
        {
            Control focus = page.GetDefaultFocusNode();
            if (focus != null) return focus;
        }
        return _focusSink.Get(this);
    }

    /// <summary>
    /// The iterator is lazy, so the children are collected when enumeration starts. Non-page
    /// children and hidden pages are skipped.
    /// </summary>
    private IEnumerable<GuidebookPage> GetVisiblePages()
    {
        List<Node> children = [];
        children.AddRange(LeftRoot.GetChildren());
        children.AddRange(RightRoot.GetChildren());

        foreach (Node child in children)
        {
            if (child is GuidebookPage ui && ui.Visible)
            {
                yield return ui;
            }
        }
    }

    /// <summary>
    /// Each spread type is tested in turn, and a match swaps both sides through SetPageSpread. The
    /// biome info page serves as the left side of both biome and top-level spreads. If no type
    /// matches, the visible pages stay as they were, but the page number still updates.
    /// </summary>
    public void UpdateVisuals(bool playSound)
    {
        if (playSound)
        {
            _pageSound.Get(this).Play();
        }

        if (CoreState.CurrentGuidebookUiState.CurrentPage is GuidebookSpreadBird)
        {
            SetPageSpread(_scoredPhotosPageLeft.Get(this), _birdInfoRight.Get(this));
        }

        if (CoreState.CurrentGuidebookUiState.CurrentPage is GuidebookSpreadBiome)
        {
            SetPageSpread(_biomeInfoLeft.Get(this), _biomeIndexPageRight.Get(this));
        }

        if (CoreState.CurrentGuidebookUiState.CurrentPage is GuidebookSpreadTopLevel)
        {
            SetPageSpread(_biomeInfoLeft.Get(this), _fullIndexRight.Get(this));
        }

        if (CoreState.CurrentGuidebookUiState.CurrentPage is GuidebookSpreadScrapbook)
        {
            SetPageSpread(_scrapbookLeft.Get(this), _scrapbookRight.Get(this));
        }
        if (CoreState.CurrentGuidebookUiState.CurrentPage is GuidebookSpreadPointOfInterest)
        {
            SetPageSpread(_pointOfInterestPhoto.Get(this), _pointOfInterestInfo.Get(this));
        }
        
        if (CoreState.CurrentGuidebookUiState.CurrentPage is GuidebookSpreadCharacter)
        {
            SetPageSpread(_characterPageLeft.Get(this), _inventoryPageRight.Get(this));
        }
        if (CoreState.CurrentGuidebookUiState.CurrentPage is GuidebookSpreadPointOfInterestIndex)
        {
            SetPageSpread(_pointOfInterestIndexLeft.Get(this), _pointOfInterestIndexRight.Get(this));
        }

        // The page number is 1-based: index 0 shows "1".
        _pageNumber.Get(this).Text = (CoreState.CurrentGuidebookUiState.CurrentPageIndex + 1).ToString();
    }

    private void SetPageSpread(GuidebookPage left, GuidebookPage right)
    {
        // The left side is set before the right side.
        SetPage(LeftRoot, left, LeftOrRight.Left);
        SetPage(RightRoot, right, LeftOrRight.Right);
    }

    /// <summary>
    /// Every GuidebookPage child is hidden first, then only the requested one is shown and
    /// initialized with its side. Other children are left as they are. Initialize runs again on
    /// every redraw, including silent data-change redraws.
    /// </summary>
    private void SetPage(Control root, GuidebookPage pageToShow, LeftOrRight side)
    {
        var nodes = root.GetChildren();
        foreach (Node page in nodes)
        {
            if (page is GuidebookPage ui)
            {
                ui.Visible = false;
                if (page == pageToShow)
                {
                    pageToShow.Visible = true;
                    pageToShow.Initialize(side);
                }
            }
        }
    }
}
