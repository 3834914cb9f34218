/*
 * Drives a row of AnimatedStar children, either setting them at once to a count of filled stars or
 * staggering pop-in animations on a shared multiplex tween.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using ExTween;
using WelteVikCore.Core;

namespace BirdGame.UI;

public partial class AnimatedStarsRow : Control
{
	List<AnimatedStar> _stars = new();

	public override void _Ready()
	{
		// Only direct AnimatedStar children are collected, once, in scene order.
		_stars = GetChildren().Where(a => a is AnimatedStar).Cast<AnimatedStar>().ToList();
	}
	
	public void SnapVisibleStars(int numberOfStars, bool hideMissing)
	{
		foreach (AnimatedStar star in _stars)
		{
			if (hideMissing)
				star.ShowNothing();
			else
				star.ShowEmptyStar();
		}
		// Clamped to the row size: asking for 5 with 3 stars fills 3.
		for (int i = 0; i < Math.Min(numberOfStars, _stars.Count); i++)
		{
			_stars[i].ShowFilled();
		}
	}
	
	public void AnimateStarVisible(MultiplexTween tween, int starIndex)
	{
		if (!_stars.IsValidIndex(starIndex)) return;

		SequenceTween starTween = new();
		
		// Sequences run in parallel inside the multiplex, so index 2 starts after 0.3 s.
		starTween.Add(new WaitSecondsTween(0.15f * starIndex));
		tween.Add(starTween);
		
		_stars[starIndex].AnimateOn(starTween);
	}

	public void HideAll()
	{
		foreach (AnimatedStar star in _stars)
		{
			star.ShowNothing();
		}
	}
}
