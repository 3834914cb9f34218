/*
 * Shows a batch of scored photographs one at a time. Each print slides in, its guidebook stars
 * animate, and its score items count up while money is credited to the save file's wallet. Setup
 * copies the photos and builds a virtual guidebook holding the star counts from before this batch.
 * Opening the popup defers LateLayoutSetup, which starts the intro tween and queues the first
 * photo onto _mainTween. AfterProcess advances _mainTween every frame. Continue, from the button
 * or a held interact, fast-forwards _mainTween or, once it is done, queues the next photo. After
 * the last photo, one more continue plays an exit tween that closes the popup, and closing sends a
 * telemetry summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using ExTween;
using ExTween.Tweens;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;
using BirdGame.Core;

namespace BirdGame.UI;

public partial class DevelopUi : PopupController
{
    private readonly CachedNode<Control> _background = new("Background");
    /// <summary>
    /// Plays only the intro fade and slide. AfterProcess updates it with UpdateAndClearIfDone,
    /// unlike the other tweens, which are updated with plain Update.
    /// </summary>
    private readonly SequenceTween _backgroundTween = new();

    private readonly CachedNode<Button> _continueButton = new("Stack/Right/ScoreStack/ContinueButton");
    private readonly CachedNode<Button> _copyToClipboardButton = new("Stack/Left/LeftStack/CopyButton");
    private readonly CachedNode<Polaroid> _currentPhoto = new("Stack/Center/CenterStack/Photos/Aspect/PhotoRoot/CurrentPicture");

    private readonly CachedNode<Control> _developOTronTexture = new("Stack/Center/CenterStack/BelowPhoto/DevelopOTron/DevOTronTexture");
    /// <summary>
    /// Receives every per-photo step that QueueNextPhoto appends. IsDone is the signal that the
    /// current photo has finished presenting, which gates continue and the save and copy buttons.
    /// </summary>
    private readonly SequenceTween _mainTween = new();
    /// <summary>
    /// Built on the first nudge and afterwards only Reset, so later score items replay the same
    /// wobble from its start.
    /// </summary>
    private readonly SequenceTween _nudgeCurrentPhotoTween = new();
    private readonly SequenceTween _nudgeTotalTween = new();

    private readonly CachedNode<Polaroid> _otherPhoto = new("Stack/Center/CenterStack/Photos/Aspect/PhotoRoot/OtherPicture");
    /// <summary>
    /// Photos still waiting to be shown. QueueNextPhoto removes them from the front, and
    /// RequestNext uses an empty list to detect the end.
    /// </summary>
    private readonly List<ScoredPhoto> _photos = new();

    private readonly CachedNode<DevelopPreviousStarsGrid> _previousStarsGrid = new("Stack/Left/LeftStack/DevelopCompletedCells");
    private readonly CachedNode<AudioStreamPlayer> _printSound = new("PrintSound");
    private readonly CachedNode<Button> _saveToDesktopButton = new("Stack/Left/LeftStack/SaveButton");

    private readonly CachedPackedScene<DevelopScoreItemUi> _scoreItemUiPrefab = new("res://Scenes/UI/DevelopUiScoreItem.tscn");
    private readonly CachedNode<Control> _scoreRoot = new("Stack/Right/ScoreStack/ScrollContainer/ScoreRoot");
    private readonly CachedNode<AudioStreamPlayer> _shinySound = new("Sounds/Shiny");
    private readonly CachedNode<Node> _sounds = new("Sounds");
    private readonly CachedNode<AnimatedStarsRow> _stars = new("Stack/Center/CenterStack/AbovePhoto/Stars");
    /// <summary>
    /// The whole batch, never shrunk. It feeds the virtual guidebook and the telemetry sent on
    /// close.
    /// </summary>
    private readonly List<ScoredPhoto> _startingPhotos = new();
    private readonly CachedNode<AudioStreamPlayer> _tickSound = new("Sounds/Tick");
    private readonly CachedNode<Label> _totalLabel = new("Stack/Right/Total/TotalLabel");
    /// <summary>
    /// Star counts as the player should see them during the animation. They start at pre-batch
    /// values and are raised as each photo's hole punch lands.
    /// </summary>
    private readonly SerializedGuidebook _virtualGuidebook = new();

    /// <summary>
    /// Value currently shown on the total label. AfterProcess moves it toward _targetTotal.
    /// </summary>
    private int _currentTotal;

    private bool _hasNudgedCurrentPhoto;

    private bool _hasNudgedTotal;

    private bool _hasPreviousPhoto;

    /// <summary>
    /// Null while interact is not held; otherwise the seconds since the last auto-repeat of
    /// continue.
    /// </summary>
    private float? _heldPressTimer;

    private bool _isContinuePressed;

    /// <summary>
    /// Set by RequestNext once no photos remain. From then on the exit tween runs, RequestNext does
    /// nothing, and the save and copy buttons stay disabled.
    /// </summary>
    private bool _isFullyDone;

    /// <summary>
    /// Sum of the positive, addable score values shown so far, used by AddToTotal.
    /// </summary>
    private int _targetTotal;

    /// <summary>
    /// Money actually credited to the wallet, reported as GainedMoney when the popup closes.
    /// </summary>
    private int _totalMoneyGained;

    private WorldState State => CoreState.WorldState;

    private Control ScoreRoot => _scoreRoot.Get(this);

    private Polaroid OtherPhoto => _otherPhoto.Get(this);

    private Polaroid CurrentPhoto => _currentPhoto.Get(this);

    private Label TotalLabel => _totalLabel.Get(this);

    private AnimatedStarsRow Stars => _stars.Get(this);

    private Control DevelopOTronTexture => _developOTronTexture.Get(this);

    private Control Background => _background.Get(this);

    private Button ContinueButton => _continueButton.Get(this);

    private Button CopyToClipboardButton => _copyToClipboardButton.Get(this);

    private Button SaveToDesktopButton => _saveToDesktopButton.Get(this);

    private DevelopPreviousStarsGrid PreviousStarsGrid => _previousStarsGrid.Get(this);

    public void Setup(List<ScoredPhoto> photos)
    {
        // Both lists receive the same photo references. _photos is consumed as photos are shown,
        // while _startingPhotos keeps the full batch.
        _startingPhotos.AddRange(photos);
        _photos.AddRange(photos);

        SetupVirtualGuidebook();
    }

    /// <summary>
    ///     Sets up dummy versions of the guidebook entries stuff that has not been earned yet.
    /// </summary>
    private void SetupVirtualGuidebook()
    {
        // Species that have a guidebook bird in this batch. Their remaining poses are filled from
        // the real save further down.
        var speciesIdsPictured = new HashSet<BirdSpeciesEnum>();
        foreach (var photo in _startingPhotos)
        {
            var guidebookBird = photo.Photograph.GuidebookStarBird();
            if (!guidebookBird.HasValue)
            {
                continue;
            }

            speciesIdsPictured.Add(guidebookBird.Value.Species);

            // Only photos that changed stars record their PreviousStarCount. If two photos share a
            // species and pose, the lower count wins: previous counts of 2 then 1 leave 1.
            if (photo.StarDelta != 0)
            {
                var setTo = photo.PreviousStarCount;
                var previous = _virtualGuidebook.GetEntry(guidebookBird.Value.Species, guidebookBird.Value.CalculateGuidebookPose());
                if (previous != null)
                {
                    setTo = Math.Min(setTo, previous.Value.StarCount);
                }
                _virtualGuidebook.SetStarCountIgnoringPhoto(guidebookBird.Value.Species, guidebookBird.Value.CalculateGuidebookPose(), setTo);
            }
        }

        // A pose is copied from the real guidebook only if no photo in the batch set it, so
        // unchanged poses show their saved stars instead of appearing empty.
        var realGuidebook = CoreState.SerializedState.SaveFile.Guidebook;
        foreach (var id in speciesIdsPictured)
        {
            foreach (var pose in SerializationConstants.GuidebookPoses())
            {
                if (_virtualGuidebook.GetEntry(id, pose) == null)
                {
                    var realEntry = realGuidebook.GetEntry(id, pose);
                    if (realEntry != null)
                    {
                        _virtualGuidebook.SetStarCountIgnoringPhoto(id, pose, realEntry.Value.StarCount);
                    }
                }
            }
        }
    }

    protected override void OnPopupOpened()
    {
        // Deferred so that layout has given the device texture and photos their real sizes and
        // positions before LateLayoutSetup reads them.
        CallDeferred(nameof(LateLayoutSetup));
    }

    protected override void OnPopupClosed()
    {
        var avgStarCount = (float)_startingPhotos.Sum(photo => photo.CalculateOwnStarCount(false)) / _startingPhotos.Count;

        // A lazy query that is enumerated twice below. ToHashSet collapses repeated species, while
        // the ToList count includes every qualifying bird in every photo.
        var distinctBirdSpeciesUsed = _startingPhotos.SelectMany(a => a.Photograph.AllQualifyingBirds()).Select(a => a.BirdSpecies);
        CoreState.Telemetry.Send(new TelemetryEventPhotosDeveloped
        {
            GainedStars = _startingPhotos.Sum(photo => photo.StarDelta),
            GuidebookQualifyingPhotos = _startingPhotos.Count(a => a.Photograph.CanAddToGuidebook),
            GainedMoney = _totalMoneyGained,
            CountPhotosDeveloped = _startingPhotos.Count,
            AverageStarRating = avgStarCount,
            BirdSpeciesUsed = distinctBirdSpeciesUsed.Select(a => a.UidAsEnum()).ToHashSet(),
            TotalBirdsPictured = distinctBirdSpeciesUsed.ToList().Count
        });
    }

    public override void _Ready()
    {
        OtherPhoto.Visible = false;

        // Removes any score rows left in the scene and zeroes the total before anything is shown.
        ScoreRoot.QueueFreeAllChildren();
        SetTotalValue(0);

        ContinueButton.Text = CoreState.Translated("develop.continue");
        ContinueButton.Icon = new ControllerIconTexture { path = "interact" };
        ContinueButton.Pressed += OnContinuePressed;
        SaveToDesktopButton.Pressed += OnSavePressed;
        // OS.GetName decides visibility, so the copy button appears only on macOS and Windows.
        CopyToClipboardButton.Visible = OS.GetName() == "macOS" || OS.GetName() == "Windows";
        CopyToClipboardButton.Pressed += OnCopyPressed;
    }

    private void OnSavePressed()
    {
        // Saves the image of the photo currently on screen through SteamWrapper. Copy does the
        // same via the clipboard, and both try the PrintPhoto achievement.
        SteamWrapper.Instance.SaveScreenshot(CurrentPhoto.Photograph.Image);
        CoreState.Achievements.TryEarn(AchievementEnum.PrintPhoto);
        CoreState.Telemetry.Send(new TelemetryEventButtonPressed
        {
            Description = "save_photo_to_steam_from_devotron"
        });
    }

    private void OnCopyPressed()
    {
        CurrentPhoto.Photograph.CopyToClipboard();
        CoreState.Achievements.TryEarn(AchievementEnum.PrintPhoto);
        CoreState.Telemetry.Send(new TelemetryEventButtonPressed
        {
            Description = "copy_photo_to_clipboard_from_devotron"
        });
    }

    /// <summary>
    /// The same handler serves the button, the interact press and held-interact repeats. It either
    /// skips ahead or moves on to the next photo.
    /// </summary>
    private void OnContinuePressed()
    {
        if (_mainTween.IsDone())
        {
            RequestNext();
        }
        else
        {
            // Advances _mainTween by ten seconds of tween time in one call. Any steps still left
            // after that play normally.
            _mainTween.Update(10); // Animate really fast until we're done.
        }
    }

    private void LateLayoutSetup()
    {
        SetPivotOffsets();

        // The laid-out position is captured as the slide target, because the callback below moves
        // the texture away from it.
        var device = DevelopOTronTexture.Position;

        var fadeIn = new TweenableFloat(() => Background.Modulate.A, a =>
        {
            Background.Modulate = Background.Modulate with { A = a };
        });
        var slide = DevelopOTronTexture.TweenableLocalPosition();

        // Background fade in AND device slide in.
        _backgroundTween.Add(
            new MultiplexTween()
                .Add(new SequenceTween().Add(fadeIn.CallbackSetTo(0)).Add(fadeIn.TweenTo(1, 1, Ease.Linear)))
                .Add(new SequenceTween()
                    .Add(slide.CallbackSetTo(new Vector2(0, DevelopOTronTexture.Size.Y)))
                    .Add(slide.TweenTo(device, 0.25f, ExTween.Ease.QuadFastSlow)))
        );

        HideEphemeralThings();
        QueueNextPhoto();
    }

    private void SetPivotOffsets()
    {
        CurrentPhoto.PivotOffset = CurrentPhoto.Size / 2;
        OtherPhoto.PivotOffset = OtherPhoto.Size / 2;
    }

    /// <summary>
    /// Appends one photo's presentation to _mainTween. If a print is already up, it first hands
    /// that print to OtherPhoto and, when finished, runs the exit. Then the new print rises, its
    /// stars show, and its score rows count in. Positions are local: zero is on screen, and plus or
    /// minus the popup height is below or above the screen.
    /// </summary>
    private void QueueNextPhoto()
    {
        var onscreenPosition = Vector2.Zero;
        var offscreenAbovePosition = new Vector2(0, -Size.Y);
        var offscreenBelowPosition = new Vector2(0, Size.Y);

        var currentPhotoPosition = CurrentPhoto.TweenableLocalPosition();
        // OtherPhoto takes the current print's spot before everything is hidden. The callback
        // below then gives it the current photograph, so the old print stays visible while the new
        // one slides in.
        _mainTween.Add(new CallbackTween(() =>
        {
            OtherPhoto.Position = CurrentPhoto.Position;
            HideEphemeralThings();
        }));

        if (_hasPreviousPhoto)
        {
            var backgroundOpacity = new TweenableFloat(
                () => Background.Modulate.A,
                a => Background.Modulate = Background.Modulate with { A = a }
            );
            // Wrapped in a DynamicTween so _isFullyDone is read when this step runs, not when it
            // is queued. RequestNext sets the flag before its final QueueNextPhoto, so that final
            // run gets the exit sequence: the device slides down, the old print flies up, the
            // background fades, a 0.15 second pause follows, and PromptExit closes the popup.
            ITween promptExit()
            {
                if (_isFullyDone)
                {
                    return new SequenceTween()
                        .Add(new MultiplexTween()
                            .Add(DevelopOTronTexture.TweenableLocalPosition().TweenTo(new Vector2(0, DevelopOTronTexture.Size.Y), 0.25f, Ease.QuadFastSlow))
                            .Add(OtherPhoto.TweenableLocalPosition().TweenTo(offscreenAbovePosition, 0.5f, Ease.QuadFastSlow))
                            .Add(backgroundOpacity.TweenTo(0, 0.25f, Ease.Linear)))
                        .Add(new WaitSecondsTween(0.15f))
                        .Add(new CallbackTween(PromptExit));
                }

                return new EmptyTween();
            }

            _mainTween.Add(new CallbackTween(() =>
            {
                OtherPhoto.SetPhotograph(CurrentPhoto.Photograph);
                OtherPhoto.Visible = true;
            }))
                .Add(new SequenceTween()
                    .Add(currentPhotoPosition.CallbackSetTo(offscreenBelowPosition))
                    .Add(new DynamicTween(promptExit)));
        }

        // With no photos left, only the hand-off and exit steps above stay queued.
        var scoredPhoto = _photos.FirstOrDefault();
        if (scoredPhoto == null)
        {
            return;
        }

        _photos.Remove(scoredPhoto);
        _hasPreviousPhoto = true;

        // The new print starts below the screen and plays the print sound. It rises to 100 pixels
        // above its rest in 0.4 seconds, waits 0.1 seconds, then settles in 0.25 seconds.
        _mainTween.Add(new CallbackTween(() =>
            {
                CurrentPhoto.SetPhotograph(scoredPhoto.Photograph);
                CurrentPhoto.Visible = true;
            }))
            .Add(currentPhotoPosition.CallbackSetTo(offscreenBelowPosition))
            .Add(new CallbackTween(() => _printSound.Get(this).Play()))
            .Add(currentPhotoPosition.TweenTo(
                onscreenPosition + new Vector2(0, -100), 0.4f, Ease.Linear));

        _mainTween.Add(new WaitSecondsTween(0.1f))
            .Add(currentPhotoPosition.TweenTo(
                onscreenPosition, 0.25f, Ease.CubicFastSlow));

        _mainTween.Add(new CallbackTween(() =>
            {
                OtherPhoto.Visible = false;
            }))
            .Add(new DynamicTween(() =>
            {
                var sequence = new SequenceTween();

                var guidebookBird = scoredPhoto.Photograph.GuidebookStarBird();
                if (guidebookBird != null)
                {
                    var pose = guidebookBird.Value.CalculateGuidebookPose();

                    void showCurrentBirdStarsInGuidebook()
                    {
                        ShowGuidebookStars(guidebookBird.Value);
                    }

                    sequence.Add(new CallbackTween(showCurrentBirdStarsInGuidebook));

                    // When the photo earned stars, the row starts at the old count, and each new
                    // star index animates in parallel. For example, going from 1 to 3 animates
                    // indices 1 and 2.
                    if (scoredPhoto.NewStarCount > scoredPhoto.PreviousStarCount)
                    {
                        Stars.SnapVisibleStars(scoredPhoto.PreviousStarCount, false);

                        void playStarSound()
                        {
                            PlayStarSound(scoredPhoto.NewStarCount);
                        }

                        sequence.Add(new CallbackTween(playStarSound));

                        var star = new MultiplexTween();
                        sequence.Add(star);
                        for (var i = scoredPhoto.PreviousStarCount; i < scoredPhoto.NewStarCount; i++)
                        {
                            Stars.AnimateStarVisible(star, i);
                        }

                        if (scoredPhoto.NewStarCount >= 1)
                        {
                            CoreState.Achievements.TryEarn(AchievementEnum.FirstGuidebookStar);
                        }

                        // The hole punch shares the star multiplex. Its callback writes the new
                        // count into the virtual guidebook and redraws the grid, and a one-second
                        // wait follows.
                        var guidebookScoreUpdateTween = new SequenceTween();
                        void afterDelayGuidebookScoreUpdate()
                        {
                            _virtualGuidebook.SetStarCountIgnoringPhoto(guidebookBird.Value.Species,
                                pose, scoredPhoto.NewStarCount);
                            ShowGuidebookStars(guidebookBird.Value);
                        }

                        PreviousStarsGrid.AnimateHolePunch(pose, guidebookScoreUpdateTween, afterDelayGuidebookScoreUpdate);

                        star.Add(guidebookScoreUpdateTween);

                        sequence.Add(new WaitSecondsTween(1));
                    }
                    else
                    {
                        // No gain: the row simply shows the photo's own star count without
                        // animating.
                        Stars.SnapVisibleStars(scoredPhoto.CalculateOwnStarCount(false), false);
                    }
                }

                return sequence;
            }));
        // Each entry, the final total row included, gets its own branch. Branches are staggered by
        // index over 8 seconds, so entries start at 0, 0.125 and 0.25 seconds. Each branch adds
        // its row, then 0.2 seconds later credits the wallet if ShouldAdd and ticks.
        ITween sequenceScoreItems()
        {
            var parallelScoreItems = new MultiplexTween();
            var runningDelaySeconds = 0;
            foreach (var scoreEntry in AllScoreEntries(scoredPhoto))
            {
                parallelScoreItems
                    .Add(new SequenceTween()
                        .Add(new WaitSecondsTween(runningDelaySeconds / 8f)) // Sequential add.
                        .Add(new CallbackTween(() => AddScoreItem(scoreEntry)))
                        .Add(new WaitSecondsTween(0.2f))
                        .Add(
                            new CallbackTween(() =>
                            {
                                if (scoreEntry.ShouldAdd())
                                {
                                    _totalMoneyGained += scoreEntry.Value;
                                    CoreState.SerializedState.SaveFile.Wallet.Currency += scoreEntry.Value;
                                }
                                PlayTickSound();
                            })));
                runningDelaySeconds += 1;
            }
            return parallelScoreItems;
        }
        _mainTween.Add(new DynamicTween(sequenceScoreItems));
    }

    private void ShowGuidebookStars(BirdDescription guidebookBird)
    {
        PreviousStarsGrid.Visible = true;
        PreviousStarsGrid.ShowForBird(guidebookBird.Species, _virtualGuidebook);
    }

    private IEnumerable<ScoreEntry> AllScoreEntries(ScoredPhoto scoredPhoto)
    {
        // Materialized once so the yielded entries and the summed total come from the same list.
        // The total row sums every entry value, whatever ShouldAdd returns.
        var normalEntries = scoredPhoto.ScoreEntries(CoreState.Translated).ToList();

        var normalSum = normalEntries.Sum(entry => entry.Value);

        foreach (var entry in normalEntries)
        {
            yield return entry;
        }

        yield return new ScoreEntry(CoreState.Translated("develop.total_value"), normalSum);
    }

    private void HideEphemeralThings()
    {
        Stars.HideAll();
        PreviousStarsGrid.Visible = false;
        CurrentPhoto.Visible = false;
        OtherPhoto.Visible = false;

        ScoreRoot.QueueFreeAllChildren();
    }

    private void PlayTickSound()
    {
        // A polyphony of 5 lets overlapping ticks from staggered rows sound together. The random
        // pitch between 0.75 and 1.25 keeps repeated ticks varied.
        _tickSound.Get(this).MaxPolyphony = 5;
        _tickSound.Get(this).VolumeLinear = 0.25f;
        _tickSound.Get(this).PitchScale = Global.DirtyRandom.NextFloat(0.75f, 1.25f);
        _tickSound.Get(this).Play();
    }

    private void PlayStarSound(int starCount)
    {
        // Looks up a node named after the new star count. If a count has no such node, nothing
        // plays.
        var sound = GetNodeOrNull<AudioStreamPlayer>($"Sounds/Star{starCount}");
        sound?.Play();
    }

    private void AddScoreItem(ScoreEntry scoreEntry)
    {
        var item = _scoreItemUiPrefab.LoadAndInstantiate();
        item.Initialize(scoreEntry);
        // The row is attached through CallDeferred, so it appears in the list at a later point in
        // the frame rather than during the tween update.
        ScoreRoot.CallDeferred(Node.MethodName.AddChild, item);

        // Only positive, addable entries bounce the photo and raise the target total. The wallet
        // credit happens separately in the branch callback 0.2 seconds later.
        if (scoreEntry.Value > 0 && scoreEntry.ShouldAdd())
        {
            NudgeCurrentPhoto();
            AddToTotal(scoreEntry.Value);
        }

        if (scoreEntry.Achievement != AchievementEnum.Invalid)
        {
            CoreState.Achievements.TryEarn(scoreEntry.Achievement);
        }

        if (scoreEntry.ScoreType == ScoreEntryType.GuidebookShiny)
        {
            _shinySound.Get(this).Play();
        }
    }

    /// <summary>
    /// Wobbles the print about its centre. It tilts to 5.625 degrees (converted to radians), swings
    /// to the opposite side, and then makes quarter-size swings, about 0.45 seconds in all. Pivot
    /// offsets are recomputed first so the rotation stays centred.
    /// </summary>
    private void NudgeCurrentPhoto()
    {
        if (!_hasNudgedCurrentPhoto)
        {
            _hasNudgedCurrentPhoto = true;

            var rotation = CurrentPhoto.TweenableLocalRotationRadians();
            const float bounceAmount = Mathf.Pi / 180 * 5.625f;
            const float bounceTime = 0.1f;
            _nudgeCurrentPhotoTween
                .Add(new CallbackTween(SetPivotOffsets))
                .Add(rotation.CallbackSetTo(bounceAmount))
                .Add(rotation.TweenTo(-bounceAmount, bounceTime, Ease.QuadFastSlow))
                .Add(rotation.TweenTo(0, bounceTime, Ease.QuadSlowFast))
                .Add(rotation.TweenTo(bounceAmount / 4, bounceTime / 2, Ease.QuadFastSlow))
                .Add(rotation.TweenTo(0, bounceTime / 2, Ease.QuadSlowFast))
                .Add(rotation.TweenTo(-bounceAmount / 4, bounceTime / 2, Ease.QuadFastSlow))
                .Add(rotation.TweenTo(0, bounceTime, Ease.QuadSlowFast));
        }
        else
        {
            _nudgeCurrentPhotoTween.Reset();
        }
    }

    /// <summary>
    /// Bounces the total label's scale 1 to 1.25 to 0.9 to 1 over 0.55 seconds, replaying through
    /// Reset on later calls, then raises the target that AfterProcess counts toward.
    /// </summary>
    private void AddToTotal(int addedValue)
    {
        if (!_hasNudgedTotal)
        {
            _hasNudgedTotal = true;

            var scale = new TweenableFloat(() => TotalLabel.Scale.X, scale2 =>
            {
                TotalLabel.Scale = new Vector2(scale2, scale2);
            });
            var bounceTime = 0.15f;
            var bounceScale = 1.25f;
            _nudgeTotalTween.Add(scale.TweenTo(bounceScale, bounceTime, Ease.QuadFastSlow))
                .Add(scale.TweenTo(0.9f, 0.25f, Ease.QuadFastSlow))
                .Add(scale.TweenTo(1, bounceTime, Ease.QuadSlowFast));
        }
        else
        {
            _nudgeTotalTween.Reset();
        }

        _targetTotal += addedValue;
    }

    protected override void AfterUnhandledInput(InputEvent inputEvent)
    {
        // A press acts as one continue and starts the hold timer, and the input is marked handled.
        // A release clears both the flag and the timer, which stops the auto-repeat.
        if (inputEvent.IsActionPressed(StringNameCache.Interact))
        {
            _isContinuePressed = true;
            _heldPressTimer = 0;
            OnContinuePressed();
            GetViewport().SetInputAsHandled();
        }

        if (inputEvent.IsActionReleased(StringNameCache.Interact))
        {
            _isContinuePressed = false;
            _heldPressTimer = null;
        }
    }

    public override void AfterProcess(double delta)
    {
        CopyToClipboardButton.Disabled = ShouldButtonsBeDisabled();
        SaveToDesktopButton.Disabled = ShouldButtonsBeDisabled();

        // Each frame moves 10 percent of the remaining gap, truncated to an integer. From 0 toward
        // 50 the display reads 5, then 9, and so on. Once the gap is under 10, the step truncates
        // to 0 and the value snaps to the target.
        if (_currentTotal < _targetTotal)
        {
            var deltaTotal = (_targetTotal - _currentTotal) * 0.1f;
            _currentTotal = (int)(_currentTotal + deltaTotal);
            // If it's too small now we can't progress anymore, just skip to the end.
            if ((int)deltaTotal == 0)
            {
                _currentTotal = _targetTotal;
            }
            SetTotalValue(_currentTotal);
        }

        var floatDelta = (float)delta;
        _mainTween.Update(floatDelta);
        _nudgeTotalTween.Update(floatDelta);
        _nudgeCurrentPhotoTween.Update(floatDelta);

        _backgroundTween.UpdateAndClearIfDone(floatDelta);

        // While interact is held, continue repeats about every 0.15 seconds after the initial
        // press.
        if (_heldPressTimer != null && _isContinuePressed)
        {
            _heldPressTimer += (float)delta;
            if (_heldPressTimer > 0.15f)
            {
                OnContinuePressed();
                _heldPressTimer = 0;
            }
        }
    }

    public override Control GetDefaultFocusNode()
    {
        return ContinueButton;
    }

    private bool ShouldButtonsBeDisabled()
    {
        // Save and copy stay usable only while a print is fully presented and the batch is not
        // finished.
        return !_mainTween.IsDone() || _isFullyDone;
    }


    private void RequestNext()
    {
        // The last call sets _isFullyDone and still queues, so the exit steps are appended. Any
        // later continue does nothing.
        if (!_isFullyDone)
        {
            if (_photos.Count == 0)
            {
                _isFullyDone = true;
            }

            QueueNextPhoto();
        }
    }

    private void PromptExit()
    {
        LocalClient.Print("Done developing!");
        ClosePopup();
    }

    private void SetTotalValue(int value)
    {
        TotalLabel.Text = $"${value}";
        // Centering is deferred so the minimum size is measured after the new text takes effect.
        CallDeferred(nameof(CenterTotal));
    }

    private void CenterTotal()
    {
        // Sizing the label to its text and offsetting it by half that size centres it on its
        // parent's origin. Setting the pivot to the same centre makes the scale bounce grow from
        // the middle.
        TotalLabel.Size = TotalLabel.GetMinimumSize();
        var center = TotalLabel.Size / 2;
        TotalLabel.PivotOffset = center;
        TotalLabel.Position = -center;
    }
}
