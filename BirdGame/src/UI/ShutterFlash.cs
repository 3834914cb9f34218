/*
 * Flash queues a tween sequence that snaps the rect to full transparency at the origin and fades
 * it in. It then slides the rect up by its own height while fading it out, and _Process advances
 * the sequence each frame.
 */
using Godot;
using WelteVikGodot.Tweenables;
using ExTween;

namespace BirdGame.UI;

public partial class ShutterFlash : ColorRect
{
    private readonly SequenceTween _tween = new();
    private TweenableVector2 _position = new();
    private TweenableFloat _opacity = new();
    public void Flash()
    {
        // Clearing first restarts the effect if Flash is called again mid-animation.
        _tween.Clear();
        // Ends with the bottom edge at the old top; for example, a 720-tall rect moves from y 0 to
        // y -720.
        var offTop = new Vector2(0, -Size.Y);
        _tween
            .Add(_opacity.CallbackSetTo(0f))
            .Add(_position.CallbackSetTo(Vector2.Zero))
            .Add(new MultiplexTween()
                .Add(_opacity.TweenTo(1f, 0.05f, Ease.Linear))
            )
            .Add(new MultiplexTween()
                .Add(_position.TweenTo(offTop, 0.3f, Ease.QuadFastSlow))
                .Add(_opacity.TweenTo(0, 0.15f, Ease.QuadFastSlow))
            );
    }
    
    public override void _Ready()
    {
        _opacity = new TweenableFloat(
            () => Color.A,
            (a) =>
            {
                // Color is a struct, so the alpha is changed on a copy and written back.
                var c = Color;
                c.A = a;
                Color = c;
            });
        _position = new TweenableVector2(
            () => Position,
            (pos) => Position = pos);
        _opacity.Value = 0;
    }

    public override void _Process(double delta)
    {
        _tween.UpdateAndClearIfDone((float) delta);
    }
}
