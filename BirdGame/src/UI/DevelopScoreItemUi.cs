/*
 * Displays one score line whose text and styling depend on the entry's ScoreType, and slides it in
 * from the right once it enters the tree. _Ready builds the animation and _Process drives it, so
 * the row stays hidden until the first tween step runs.
 */
using ExTween;
using ExTween.Tweens;
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

[GlobalClass]
public partial class DevelopScoreItemUi : Control
{
	private readonly CachedNode<Label> _label = new("Label");
	private Label Label => _label.Get(this);

	
	private readonly ParentCore _parentCore = new();
	private GameCoreState CoreState => _parentCore.State(this);

	private readonly SequenceTween _tween = new();

	public void Initialize(ScoreEntry scoreEntry)
	{
		Label.Text = $"{scoreEntry.Text} {scoreEntry.ValueAsString()}";

		switch (scoreEntry.ScoreType)
		{
			case ScoreEntryType.ScoreCategory:
				Label.AddThemeFontSizeOverride("font_size", 40);
				break;
			case ScoreEntryType.Normal:
				break;

			case ScoreEntryType.OneTime:
				// One-time entries drop the value and show only their text.
				Label.Text = scoreEntry.Text;
				Label.AddThemeColorOverride("font_color", new Color(0.75f, 0.75f, 1, 1));
				break;

			case ScoreEntryType.Subnote:
				Label.AddThemeFontSizeOverride("font_size", 32);
				break;

			case ScoreEntryType.Trophy:
				Label.AddThemeColorOverride("font_color", Colors.Goldenrod);
				break;
			
			case ScoreEntryType.Rainbow:
				var item = new OscillateParentLabelColor();
				item.AddRainbow();
				Label.AddChild(item);
				break;
		}
	}

	public override void _Ready()
	{
		Visible = false;

		PivotOffset = Size / 2;

		var tweenable = new TweenableFloat(() => Label.Position.X, x => Label.Position = new Vector2(x,Label.Position.Y));
		// The label jumps to x=100 and appears, slides to 0 in 0.15 s, then eases back to settle
		// at x=10.
		_tween.Add(tweenable.CallbackSetTo(100))
			.Add(new CallbackTween(() => Visible = true))
			.Add(tweenable.TweenTo(0, 0.15f, Ease.QuadFastSlow))
			.Add(tweenable.TweenTo(10, 0.25f, Ease.QuadSlowFast));
	}

	public override void _Process(double delta)
	{
		_tween.UpdateAndClearIfDone((float)delta);
	}
}
