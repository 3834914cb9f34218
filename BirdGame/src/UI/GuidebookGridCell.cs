/*
 * A grid cell that shows one photo slot from one of three sources: a guidebook entry, a scrapbook
 * index or a point of interest. Each Show method records a PhotoDetailContext and sets the biome
 * icon, label, stars and polaroid visibility. Guidebook and point-of-interest photos shimmer while
 * listed as recently added in the save file, and that listing is then removed. Each frame, a hover
 * value eases toward focus and scales the cell or polaroid. A click or accept opens a camera roll
 * popup with the context from the latest Show call.
 */
using Godot;
using System;
using System.Linq;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class GuidebookGridCell : Control
{
	private readonly CachedNode<Label> _label =
		new("AspectRatioContainer/LabelAspect/Label");

	private readonly CachedNode<Polaroid> _polaroid =
		new("AspectRatioContainer/Polaroid");

	private readonly CachedNode<TextureRect> _biomeTextureRect =
		new("AspectRatioContainer/LabelAspect/AlphaModulate/BiomeTextureBackground");

	private readonly CachedNode<AnimatedStarsRow> _stars =
		new("AspectRatioContainer/StarsOverhang/Stack/Stars");

	private readonly CachedPackedScene<CameraRollPopup> _cameraRollPopup =
		new("res://Scenes/UI/CameraRollPopup.tscn");

	private PhotoDetailContext _context;

	private readonly ParentCore _core = new();

	private GameCoreState CoreState => _core.State(this);
	private Polaroid Polaroid => _polaroid.Get(this);

	/// <summary>
	/// Clamped to 0..1 and used as a hover weight. At full value the scale is 1 + 1/10 = 1.1.
	/// </summary>
	private ClampedFloat _hoverTimer = new(0f, 1f);

	public void SetLabel(string text)
	{
		_label.Get(this).Text = text;
	}

	public void InitializeBiomeIcon(Biome biome)
	{
		if (biome != null)
		{
			_biomeTextureRect.Get(this).Visible = true;
			_biomeTextureRect.Get(this).Texture = biome.Icon;
			_biomeTextureRect.Get(this).Modulate = biome.SecondaryColor.ToColor();
		}
		else
		{
			_biomeTextureRect.Get(this).Visible = false;
		}
	}

	/// <summary>
	/// Decides whether the whole cell or only the polaroid carries the hover scale. It also gates
	/// clicks in guidebook and point-of-interest mode.
	/// </summary>
	private bool _hasPhoto;

	public void HidePolaroid()
	{
		_hasPhoto = false;
		Polaroid.Visible = false;
		_stars.Get(this).HideAll();
	}

	public void ShowPolaroidFromGuidebook(GuidebookKey key, GuidebookEntry entry)
	{
		_context = new PhotoDetailContext(key, entry.Photograph.DesiredFileName);

		var photograph = entry.Photograph;
		ShowPolaroidWithExactPhotograph(photograph);

		_hoverTimer.Value = 0f;
		_stars.Get(this).SnapVisibleStars(entry.StarCount, true);
		// Shimmer is chosen before the removal below, so a newly added photo shimmers only on the
		// first display that finds it in the list.
		Polaroid.ShowShimmer(
			CoreState.SerializedState.SaveFile.RecentlyAddedGuidebookPhotos.Select(a => a.GuidebookKey).Contains(key));

		CoreState.SerializedState.SaveFile.RecentlyAddedGuidebookPhotos.RemoveWhere(a => a.GuidebookKey == key);
	}

	private void ShowPolaroidWithExactPhotograph(Photograph entryPhotograph)
	{
		_hasPhoto = true;
		Polaroid.Visible = true;
		Polaroid.SetPhotograph(entryPhotograph);
	}

	public void ShowPolaroidFromScrapbookIfApplicable(int scrapbookIndex)
	{
		// The context is built even for an empty slot. In that case GetValueOrDefault supplies the
		// default filename.
		_context = PhotoDetailContext.Scrapbook(
			scrapbookIndex,
			CoreState.SerializedState.SaveFile.Scrapbook.Content.GetValueOrDefault(scrapbookIndex)
		);

		InitializeBiomeIcon(null);

		// The label is one-based, so index 0 shows "1".
		SetLabel((scrapbookIndex + 1).ToString());
		_stars.Get(this).SnapVisibleStars(0, true);

		// A missing key and a stored null filename are both treated as an empty slot.
		if (CoreState.SerializedState.SaveFile.Scrapbook.Content.TryGetValue(scrapbookIndex, out var photographFilename)
		    && photographFilename != null)
		{
			var photograph = PhotographDb.GetPhotograph(photographFilename);
			ShowPolaroidWithExactPhotograph(photograph);
		}
		else
		{
			HidePolaroid();
		}
	}

	public void ShowPolaroidFromPointsOfInterestIfApplicable(PointOfInterestEnum pointOfInterest)
	{
		var photograph = CoreState.SerializedState.SaveFile.Guidebook.GetPointOfInterestPhoto(pointOfInterest);
		_context = PhotoDetailContext.PointOfInterest(pointOfInterest, photograph?.DesiredFileName);

		InitializeBiomeIcon(pointOfInterest.ReadOrDefault().Biome.ReadOrDefault());

		SetLabel(string.Empty);
		_stars.Get(this).SnapVisibleStars(0, true);

		if (photograph != null)
		{
			ShowPolaroidWithExactPhotograph(photograph);

			Polaroid.ShowShimmer(
				CoreState.SerializedState.SaveFile.RecentlyAddedGuidebookPhotos.Select(a => a.PointOfInterestEnum)
					.Contains(pointOfInterest));

			CoreState.SerializedState.SaveFile.RecentlyAddedGuidebookPhotos.RemoveWhere(
				a => a.PointOfInterestEnum == pointOfInterest);
		}
		else
		{
			HidePolaroid();
		}
	}

	public override void _GuiInput(InputEvent inputEvent)
	{
		if (inputEvent.IsActionPressed(StringNameCache.UiAccept) && HasFocus())
		{
			OnClicked();
			AcceptEvent();
		}

		// A left mouse press acts without checking focus, unlike the accept action above.
		if (inputEvent is InputEventMouseButton { ButtonIndex: MouseButton.Left, Pressed: true })
		{
			OnClicked();
			AcceptEvent();
		}
	}

	public override void _Process(double delta)
	{
		if (HasFocus())
		{
			// Rises at 10 per second, so it fills in 0.1 s. It falls at 20 per second, emptying in
			// 0.05 s.
			_hoverTimer += (float)delta * 10f;
		}
		else
		{
			_hoverTimer -= (float)delta * 20f;
		}

		if (!_hasPhoto)
		{
			// The pivot at half the size makes the scaling grow from the centre instead of the
			// top-left corner.
			Scale = Vector2.One * (1f + (float)_hoverTimer / 10f);
			PivotOffset = Size / 2f;
		}

		Polaroid.Scale = Vector2.One * (1f + (float)_hoverTimer / 10f);
		Polaroid.PivotOffset = Polaroid.Size / 2f;
	}


	private void OnClicked()
	{
		if (_context.Type is PhotoDetailContext.ContextType.None)
		{
			return;
		}

		// These modes open the popup only when a photo is shown. Scrapbook mode below opens it
		// even for an empty slot.
		if (_context.Type is PhotoDetailContext.ContextType.Guidebook or PhotoDetailContext.ContextType.PointOfInterest)
		{
			if (_hasPhoto)
			{
				OpenCameraRoll();
			}
		}

		if (_context.Type is PhotoDetailContext.ContextType.Scrapbook)
		{
			OpenCameraRoll();
		}
	}

	private void OpenCameraRoll()
	{
		var cameraRollPopup = CoreState.PopupManager.OpenPopup(_cameraRollPopup, this, this);
		cameraRollPopup.Initialize(_context);
	}
}
