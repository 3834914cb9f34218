/*
 * Shows one star as hidden, empty or filled, and can queue a pop-in animation of the filled star
 * onto a caller's sequence tween. Both star images are found by child name through cached node
 * handles.
 */
using Godot;
using ExTween;
using ExTween.Tweens;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;

namespace BirdGame.UI;

public partial class AnimatedStar : Control
{
	readonly CachedNode<TextureRect> _star = new CachedNode<TextureRect>("FilledStar");
	readonly CachedNode<TextureRect> _emptyStar = new CachedNode<TextureRect>("UnfilledStar");
	TextureRect FilledStar => _star.Get(this);
	TextureRect EmptyStar => _emptyStar.Get(this);
	
	public void ShowEmptyStar()
	{
		EmptyStar.Visible = true;
		FilledStar.Visible = false;
	}

	void ResetRotationAndScale()
	{
		FilledStar.Scale = Vector2.One;
		FilledStar.Rotation = 0;
	}
	
	public void AnimateOn(SequenceTween tween)
	{
		static TweenableFloat Rotation(TextureRect Node) => Node.TweenableLocalRotationRadians();
		static TweenableFloat Scale(Control Node) => Node.TweenableUniformScale();
		
		// These steps run when the tween reaches them, not when AnimateOn is called. The star
		// snaps to scale 1.5, a full turn and zero alpha, then eases back over 0.4 s.
		tween.Add(new CallbackTween(() =>
		{
			ResetRotationAndScale();
			FilledStar.Visible = true;
			// Centering the pivot makes scaling and rotation happen around the star's middle
			// instead of its top-left corner.
			FilledStar.PivotOffset = FilledStar.Size / 2;
		}))
		  .Add(Scale(FilledStar).CallbackSetTo(1.5f))
		  .Add(Rotation(FilledStar).CallbackSetTo(Mathf.Tau))
		  .Add(new TweenableFloat(() => Modulate.A, SetModulateAlpha).CallbackSetTo(0f))
		  .Add(new MultiplexTween()
		          .Add(new SequenceTween()
		                  .Add(Scale(FilledStar).TweenTo(0.9f, 0.25f, Ease.QuadFastSlow))
		                  .Add(Scale(FilledStar).TweenTo(1f, 0.15f, Ease.QuadSlowFast)))
		          .Add(Rotation(FilledStar).TweenTo(0f, 0.35f, Ease.QuadFastSlow))
		          .Add(new TweenableFloat(() => Modulate.A, SetModulateAlpha).TweenTo(1f, 0.25f, Ease.Linear))
		  );
	}

	void SetModulateAlpha(float alpha)
	{
		// Color is a struct, so it is copied, edited and assigned back.
		Color c = Modulate;
		c.A = alpha;
		Modulate = c;
	}

	public void ShowFilled()
	{
		ResetRotationAndScale();
		EmptyStar.Visible = true;
		FilledStar.Visible = true;
	}

	/// <summary>
	/// Hides both images: ShowEmptyStar hides the filled star, then the empty one is hidden too.
	/// </summary>
	public void ShowNothing()
	{
		ShowEmptyStar();
		EmptyStar.Visible = false;
	}
}
