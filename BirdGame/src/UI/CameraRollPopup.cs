/*
 * Lets the player flip through a filtered list of photo names on a row of polaroid nodes and pick
 * the one on the main polaroid. Initialize supplies the context and names. Paging queues steps on
 * one shared sequence tween, which AfterProcess advances each frame. Each step shifts the page
 * offset, snaps every polaroid onto its neighbour's slot and animates them back to their own
 * slots. Confirm writes the chosen photograph into the guidebook, scrapbook or point of interest,
 * and puts any photo it replaces back into the camera roll.
 */
using BirdGame.Core;
using BirdGameData.Serialization;
using ExTween;
using ExTween.Tweens;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Extensions;
using WelteVikGodot.Tweenables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BirdGame.UI;
public partial class CameraRollPopup : PopupController
{
	private readonly CachedNode<Button> _confirmButton = new("Stack/Bottom/ConfirmButton");
	private readonly CachedPackedScene<PhotoDetailPopup> _detailPopup = new("res://Scenes/UI/PhotoDetailPopup.tscn");
	private readonly CachedNode<Button> _detailsButton = new("Stack/Bottom/DetailsButton");
	private readonly CachedNode<Polaroid> _mainPolaroid = new("Stack/AnchorAspectFitter/Container/Slot6/MainPolaroid");
	/// <summary>
	/// Order matters: array position is the slot index that paging and clicking count from.
	/// </summary>
	[Export] private NodePath[] _polaroidPaths = Array.Empty<NodePath>();
	private readonly QuickPager _quickPager = new();
	private readonly List<AudioStreamPlayer> _soundPlayers = new();
	private readonly CachedNode<Node> _soundsRoot = new("Sounds");
	private readonly SequenceTween _tween = new();

	/// <summary>
	/// Index into _photoNames of the photo shown on the main polaroid.
	/// </summary>
	private int _pageOffset;
	private List<string> _photoNames = new();
	/// <summary>
	/// Set by Initialize, which has to run before Confirm reads it.
	/// </summary>
	private PhotoDetailContext _swapContext = default!;
	private Polaroid[]? _underlyingPolaroids;

	/// <summary>
	/// Resolved from the exported paths on first use, then cached.
	/// </summary>
	private Polaroid[] Polaroids => _underlyingPolaroids ??= _polaroidPaths.Select(GetNode<Polaroid>).ToArray();

	private int MainPolaroidIndex => Polaroids.ArrayIndexOf(MainPolaroid);
	private Polaroid MainPolaroid => _mainPolaroid.Get(this);

	public override void _Ready()
	{
		// The quick pager calls these back while a page direction is held.
		_quickPager.SetCallbacks(PreviousPage, NextPage);
	}

	public override Control GetDefaultFocusNode()
	{
		var confirmButton = _confirmButton.Get(this);
		// Falls back to the details button when the confirm button is hidden, as it is for
		// ShowAll.
		return confirmButton.Visible ? confirmButton : _detailsButton.Get(this);
	}

	private void PlaySound()
	{
		// Gathers the AudioStreamPlayer children once, on the first call.
		if (_soundPlayers.Count == 0)
		{
			foreach (var node in _soundsRoot.Get(this).GetChildren())
			{
				if (node is AudioStreamPlayer soundPlayer)
				{
					_soundPlayers.Add(soundPlayer);
				}
			}
		}

		// With no players this yields a default, which the validity check below skips.
		var soundPlayerInstance = BirdGame.Core.Global.DirtyRandom.GetRandomElementOrDefault(_soundPlayers);

		if (soundPlayerInstance.IsValid())
		{
			soundPlayerInstance.Play();
		}
	}

	protected override void OnPopupOpened()
	{
		_confirmButton.Get(this).Pressed += Confirm;
		_detailsButton.Get(this).Pressed += OpenDetails;

		var viewportRect = GetRect();

		foreach (var polaroid in Polaroids)
		{
			// Centres each polaroid horizontally and puts its top at the bottom edge, so the
			// polaroids fly up into their slots.
			var newPosition = viewportRect.Position + (viewportRect.Size / 2) - polaroid.Size / 2;
			polaroid.SetGlobalPosition(new Vector2(newPosition.X, viewportRect.Size.Y));
		}

		InterpolatePolaroidsToDestination(0.2f);
	}

	private void OpenDetails()
	{
		var photoDetailPopup = CoreState.PopupManager.OpenPopup(_detailPopup, this, _detailsButton.Get(this));

		photoDetailPopup.Initialize(MainPolaroid.Photograph, MainPolaroid.GetGlobalRect());
	}

	private void InterpolatePolaroidsToDestination(float duration)
	{
		_tween.Add(new CallbackTween(PlaySound));
		// Built lazily, so start positions are read only when this step runs, after any earlier
		// callback has moved the polaroids.
		_tween.Add(new DynamicTween(() =>
		{
			var multiplexTween = new MultiplexTween();

			for (var i = 0; i < Polaroids.Length; i++)
			{
				var polaroid = Polaroids[i];
				var destination = GetTargetRectForPolaroid(i)!.Value;

				// Two halves, easing into the midpoint and out of it, give one smooth move per
				// polaroid, with all polaroids moving in parallel.
				multiplexTween.Add(new SequenceTween()
					.Add(polaroid.TweenableGlobalRect().TweenTo(polaroid.GetGlobalRect().Lerp(destination, 0.5f), duration / 2, Ease.QuadSlowFast))
					.Add(polaroid.TweenableGlobalRect().TweenTo(destination, duration / 2, Ease.QuadFastSlow)));
			}

			return multiplexTween;
		}));
	}


	/// <summary>
	/// A polaroid's home slot is its parent Control; an out-of-range index gives null.
	/// </summary>
	private Rect2? GetTargetRectForPolaroid(int index) => Polaroids.IsValidIndex(index) ? Polaroids[index].GetParent<Control>().GetGlobalRect() : null;

	private void NextPage() => OffsetPage(1);
	private void PreviousPage() => OffsetPage(-1);

	protected override void OnPopupClosed()
	{
	}

	protected override void AfterUnhandledInput(InputEvent inputEvent)
	{
		if (inputEvent.IsActionPressed(StringNameCache.GuidebookNextPage))
		{
			// Tells the quick pager which way is held, so it can keep paging after this first
			// step.
			_quickPager.SetHoldingDirection(1);
			NextPage();
			GetViewport().SetInputAsHandled();
		}

		if (inputEvent.IsActionPressed(StringNameCache.GuidebookPreviousPage))
		{
			_quickPager.SetHoldingDirection(-1);
			PreviousPage();
			GetViewport().SetInputAsHandled();
		}

		// Releasing either action stops repeat paging.
		if (inputEvent.IsActionReleased(StringNameCache.GuidebookPreviousPage) || inputEvent.IsActionReleased(StringNameCache.GuidebookNextPage))
		{
			_quickPager.SetHoldingDirection(0);
		}
	}

	public override void AfterProcess(double delta)
	{
		var lastOffset = _pageOffset;

		if (_pageOffset != lastOffset)
		{
			UpdatePolaroidContents();
		}

		_tween.UpdateAndClearIfDone((float)delta);

		_confirmButton.Get(this).Visible = CoreState.PopupManager.TopPopup == this;
		_detailsButton.Get(this).Visible = CoreState.PopupManager.TopPopup == this;

		_quickPager.Update((float)delta);
	}

	private void OffsetPage(int offset)
	{
		// Finishing queued steps first makes _pageOffset final before the requested change is
		// worked out against it.
		_tween.SkipToEnd();
		_tween.Clear();

		var requestedChange = ClampedOffset(_pageOffset + offset) - _pageOffset;
		var absRequestedChange = Math.Abs(requestedChange);
		var sign = Math.Sign(requestedChange);

		// Example: a change of 3 runs three steps of 0.15/3 + 0.01 = 0.06 seconds, 0.18 in total.
		for (var i = 0; i < absRequestedChange; ++i)
		{
			// Clamp the total amount of time spent doing this whole animation
			// by slightly increasing the duration if we do a multi step page turn.
			AnimatePageOffset(sign, 0.15f * (1f / absRequestedChange) + 0.01f);
		}
	}

	private void Confirm()
	{
		switch (_swapContext.Type)
		{
			case PhotoDetailContext.ContextType.Guidebook:
				// The key is a guidebook key, so a species and pose entry may have no photo yet.
				var oldGuidebookEntry = CoreState.SerializedState.SaveFile.Guidebook.GetValueOrDefault(_swapContext.GuidebookKey!);
				// Telemetry is sent only when the entry was empty or the photograph actually
				// changes.
				if (!oldGuidebookEntry.HasValue || oldGuidebookEntry.Value.Photograph != MainPolaroid.Photograph)
				{
					CoreState.Telemetry.Send(new BirdGameData.Telemetry.TelemetryEventChangedGuidebookPhoto()
					{
						Bird = _swapContext.GuidebookKey!.Species,
						Pose = _swapContext.GuidebookKey.Pose
					});
				}
				if (oldGuidebookEntry is not null)
				{
					// The replaced photo goes back to the camera roll before the new one is
					// stored, so it isn't lost.
					CoreState.SerializedState.SaveFile.CameraRoll.ForceAddPhoto(oldGuidebookEntry.Value.Photograph);
				}
				CoreState.SerializedState.SaveFile.Guidebook.SetPhoto(_swapContext.GuidebookKey!, new ScoredPhoto(MainPolaroid.Photograph));
				ClosePopup();
				break;
			// Browsing every photo has nothing to swap into, so confirming opens the details
			// instead.
			case PhotoDetailContext.ContextType.ShowAll:
				OpenDetails();
				break;
			case PhotoDetailContext.ContextType.Scrapbook:
				var oldPhotoName = CoreState.SerializedState.SaveFile.Scrapbook.Content.GetValueOrDefault(_swapContext.ScrapbookIndex);
				if (oldPhotoName is not null)
				{
					CoreState.SerializedState.SaveFile.CameraRoll.ForceAddPhotoByName(oldPhotoName);
				}
				CoreState.SerializedState.SaveFile.Scrapbook.SetPhoto(_swapContext.ScrapbookIndex, MainPolaroid.Photograph);
				ClosePopup();
				break;
			case PhotoDetailContext.ContextType.PointOfInterest:
				var oldPhoto = CoreState.SerializedState.SaveFile.Guidebook.GetPointOfInterestPhoto(_swapContext.PointOfInterestConfig!);
				if (oldPhoto is not null)
				{
					CoreState.SerializedState.SaveFile.CameraRoll.ForceAddPhoto(oldPhoto);
				}
				CoreState.SerializedState.SaveFile.Guidebook.AddPointOfInterestPhoto(_swapContext.PointOfInterestConfig!, MainPolaroid.Photograph);
				ClosePopup();
				break;
		}
	}

	private void AnimatePageOffset(int offsetSign, float duration)
	{
		if (offsetSign == 0) return;

		// The offset change happens when this step runs, not when it is queued, so chained steps
		// add up one at a time.
		_tween.Add(new CallbackTween(() =>
		{
			_pageOffset += offsetSign;

			for (var i = 0; i < Polaroids.Length; i++)
			{
				// After the shift, polaroid i shows the photo that was on polaroid i + offsetSign.
				// Placing it on that slot keeps the photo still, and the tween then slides it
				// home.
				var otherIndex = i + offsetSign;
				var targetRect = GetTargetRectForPolaroid(otherIndex);
				if (targetRect is not null)
				{
					Polaroids[i].SetGlobalRect(targetRect.Value);
				}
			}

			UpdatePolaroidContents();
		}));

		InterpolatePolaroidsToDestination(duration);
	}

	public void Initialize(PhotoDetailContext context)
	{
		_swapContext = context;
		_photoNames = context.GetFilteredPhotoNames(CoreState.SerializedState.SaveFile).ToList();
		UpdatePolaroidContents();

		if (context.Type == PhotoDetailContext.ContextType.ShowAll)
		{
			_confirmButton.Get(this).Visible = false;
		}
	}

	private void UpdatePolaroidContents()
	{
		ClampPageOffset();

		// Turns the main photo's index into the index for polaroid 0. Example: main index 3 and
		// offset 5 give 2, so polaroid i shows photo i + 2.
		var pageOffset = _pageOffset - MainPolaroidIndex;

		for (var i = 0; i < Polaroids.Length; i++)
		{
			var polaroid = Polaroids[i];
			var polaroidPhotograph = GetPhotographAt(i + pageOffset);
			if (polaroidPhotograph is not null)
			{
				polaroid.Visible = true;
				polaroid.SetPhotograph(polaroidPhotograph);
			}
			else
			{
				polaroid.Visible = false;
			}
		}

		var photo = MainPolaroid.Photograph;
		CoreState.Debug.SubjectPhoto = photo;

		if (CoreState.Debug.LogPhotoRating)
		{
			if (photo.CanAddToGuidebook)
			{
				var photoStatus = new ScoredPhoto(photo);
				LocalClient.Print($"{photoStatus.CalculateOwnStarCount(CoreState.Debug.LogPhotoRating)} stars");
			}
			else
			{
				LocalClient.Print("Does not qualify");
			}
		}
	}

	private int ClampedOffset(int pageOffset)
	{
		// With no photo names, max is -1, so the result is -1 and GetPhotographAt finds nothing.
		if (pageOffset < 0) return 0;

		var max = _photoNames.Count - 1;
		return pageOffset > max ? max : pageOffset;
	}

	private void ClampPageOffset() => _pageOffset = ClampedOffset(_pageOffset);

	private Photograph? GetPhotographAt(int index)
	{
		if (_photoNames.IsValidIndex(index))
		{
			var photographName = _photoNames[index];
			return PhotographDb.GetPhotograph(photographName);
		}
		return null;
	}

	public void OnPolaroidClicked(Polaroid polaroid)
	{
		var index = Polaroids.ArrayIndexOf(polaroid);

		// Example: clicking the slot two to the right of the main polaroid pages forward by two.
		var offset = index - MainPolaroidIndex;

		// Clicking the main polaroid itself confirms it.
		if (offset == 0)
		{
			Confirm();
			return;
		}

		OffsetPage(offset);
	}
}
