/*
 * Shows a bird's guidebook star counts as a grid of CameraGuidebookStatusCell children, pairing
 * the i-th pose of SerializationConstants.GuidebookPoses() with the i-th cell by position.
 * ShowForBird fills every cell, OverrideSlot redraws one pose with a given count, and
 * AnimateHolePunch queues a scale pulse on a pose's cell into a caller-owned tween. When there are
 * fewer cells than poses, the extra poses are skipped.
 */
using BirdGame.Core;
using BirdGameData.Serialization;
using ExTween;
using ExTween.Tweens;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BirdGame.UI;

[GlobalClass]
public partial class DevelopPreviousStarsGrid : Control
{
	private readonly CachedNode<Control> _content = new("GridContainer");

	private BirdGame.Core.GameCoreState CoreState => _parentCore.State(this);

	private readonly ParentCore _parentCore = new();

	public void ShowForBird(BirdSpeciesEnum bird, SerializedGuidebook guidebook)
	{
		var poses = SerializationConstants.GuidebookPoses();

		// A pose with no guidebook entry shows 0 stars.
		var starsGridData = poses
			.Select(pose => guidebook.GetValueOrDefault(new GuidebookKey(bird, pose))?.StarCount ?? 0)
			.ToArray();

		var cells = GetCells();

		var i = 0;
		foreach (var pose in SerializationConstants.GuidebookPoses())
		{
			if (!cells.IsValidIndex(i))
			{
				return;
			}

			var cell = cells[i];

			var starCount = starsGridData.IsValidIndex(i) ? starsGridData[i] : 0;
			cell.Display(pose, starCount, CoreState.SerializedState.Settings.Locale);

			i++;
		}
	}

	private CameraGuidebookStatusCell[] GetCells()
	{
		var component = _content.Get(this);
		var cells = component.GetChildren()
		.OfType<CameraGuidebookStatusCell>()
		.ToArray();
		return cells;
	}

	public void OverrideSlot(
		GuidebookPose targetPose,
		int targetStarCount)
	{
		var cells = GetCells();
		var i = 0;
		
		foreach(var pose in SerializationConstants.GuidebookPoses())
		{
			if(!cells.IsValidIndex(i))
			{
				return;
			}
			
			if(pose == targetPose)
			{
				cells[i].Display(pose, targetStarCount, CoreState.SerializedState.Settings.Locale);
			}

			i++;
		}
	}

	/// <summary>
	/// Returns null when the pose's index is past the last cell or the pose is not in the list.
	/// </summary>
	private CameraGuidebookStatusCell? GetCellAtPose(GuidebookPose targetPose)
	{
		var cells = GetCells();
		var i = 0;

		foreach (var pose in SerializationConstants.GuidebookPoses())
		{
			if (!cells.IsValidIndex(i))
			{
				return null;
			}

			if (pose == targetPose)
			{
				return cells[i];
			}

			i++;
		}

		return null;
	}
	
	/// <summary>
	/// If no cell matches, nothing is queued and callback never runs. Otherwise it runs after the
	/// 0.15 s shrink, at the smallest point, and the whole pulse lasts 0.45 s; the caller must
	/// update the tween for any of it to play.
	/// </summary>
	public void AnimateHolePunch(GuidebookPose pose, SequenceTween tween, Action callback)
	{
		var cell = GetCellAtPose(pose);
		
		if(cell is not null)
		{
			// Centres the pivot so the scale pulse grows and shrinks about the cell's middle.
			cell.PivotOffsetRatio = new(0.5f, 0.5f);

			tween.Add(cell.TweenableUniformScale().TweenTo(0.9f, 0.15f, Ease.QuadFastSlow));
			tween.Add(new CallbackTween(callback));
			tween.Add(cell.TweenableUniformScale().TweenTo(1.1f, 0.15f, Ease.QuadFastSlow));
			tween.Add(cell.TweenableUniformScale().TweenTo(1f, 0.15f, Ease.QuadFastSlow));
		}
	}
}
