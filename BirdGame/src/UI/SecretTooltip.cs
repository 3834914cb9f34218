/*
 * Shows rich text in a panel beside a target rectangle. The label wraps at 400 pixels, and the
 * panel flips sides to stay inside the nearest clipping ancestor or the window. Callers must call
 * SetTextAndPosition every frame to keep the tooltip shown. It hides about 0.1 seconds after the
 * last call and stays hidden while a layout pass is running.
 */
using System;
using System.Threading.Tasks;
using BirdGame.Core;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Providers;

namespace BirdGame.UI;

public partial class SecretTooltip : Control
{
    private readonly CachedNode<Control> _panel = new("Panel");
    private readonly CachedNode<RichTextLabel> _text = new("Panel/Label");
    
    private RichTextLabel TextLabel => _text.Get(this);
    private Rect2Provider _targetRect = new();
    
    private float _cooldown;
    /// <summary>
    /// Holds the last requested text. Only a different text starts a new layout pass and replaces
    /// the target rectangle; repeated calls with the same text only refresh the cooldown.
    /// </summary>
    private string? _lastText;
    /// <summary>
    /// Counts the layout passes still running; _Process shows the tooltip only when this count is
    /// zero.
    /// </summary>
    private int _isWorking;
    

    public override void _EnterTree()
    {
        Visible = false;
    }

    private void OnResize()
    {
        KeepInFrame();
    }

    public void SetTextAndPosition(Rect2Provider position, string richText)
    {
        if (_lastText != richText)
        {
            _lastText = richText;
            _targetRect = position;
            MoveThenWaitThenAdjust();
        }
        // Re-armed on every call; _Process counts it down and hides the tooltip once it drops
        // below zero.
        _cooldown = 0.1f;
    }

    private async Task MoveThenWaitThenAdjust()
    {
        _isWorking += 1;
        this.Visible = false;
        const int maxWidth = 400;
        // Forcing a minimum width of 400 makes the label lay out wrapped at that width before it
        // is measured on the next frame.
        TextLabel.CustomMinimumSize = new Vector2(maxWidth, 0);
        TextLabel.Text = _lastText;
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        // If the laid-out width is over 400, the label keeps a width of 400 with its measured
        // height. Otherwise it shrinks to the text's own content size, so short text gets a small
        // box.
        if (TextLabel.Size.X > maxWidth)
        {
            TextLabel.CustomMinimumSize = TextLabel.Size with { X = maxWidth };
        }
        else
        {
            TextLabel.CustomMinimumSize = new Vector2(TextLabel.GetContentWidth(), TextLabel.GetContentHeight());
        }
        // Waits for the new size to apply before placing the panel, then waits one more frame
        // before letting _Process show it.
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        KeepInFrame();
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        _isWorking -= 1;
        
        
    }

    public override void _Process(double delta)
    {
        _cooldown -= (float)delta;
        if (_cooldown < 0)
        {
            Visible = false;
        }
        else if (_isWorking == 0)
        {
            Visible = true;
        }
        KeepInFrame();
    }

    private void KeepInFrame()
    {
        // The bounds are the global rectangle of the nearest ancestor that clips its contents, or
        // else the whole window starting at the origin.
        var root = this.ClimbAncestorsUntil<Control>(node => node.ClipContents)?.GetGlobalRect() ?? new (Vector2.Zero, DisplayServer.WindowGetSize());
        // Starts at the target's bottom-right corner. The panel rectangle is read after this move,
        // so its end reflects this spot.
        GlobalPosition = _targetRect.Value.End;
        var rect = _panel.Get(this).GetGlobalRect();
        var diff = root.End - rect.End;

        bool outDiffX = diff.X < 0;
        bool outDiffY = diff.Y < 0;

        // Example: the bounds end at (1000,700), the target spans (900,100) to (950,130), and the
        // panel is 200 by 60. The panel end is then (1150,190) and diff is (-150,510). Only X
        // overflows, so the tooltip moves to (700,130), left of the target.
        if (outDiffX && outDiffY is false)
        {
           
            GlobalPosition = new Vector2(_targetRect.Value.Position.X - rect.Size.X, _targetRect.Value.End.Y);
        }
        else if (outDiffX is false && outDiffY)
        {
            // Only the bottom overflows, so the tooltip keeps the target's right edge and sits
            // above the target's top.
            GlobalPosition = new Vector2(_targetRect.Value.End.X, _targetRect.Value.Position.Y - rect.Size.Y);
        }
        else if (outDiffX && outDiffY)
        {
            // Both edges overflow, so the tooltip moves left of the target and its panel's bottom
            // lines up with the target's bottom.
            GlobalPosition = new Vector2(_targetRect.Value.Position.X - rect.Size.X, _targetRect.Value.End.Y - rect.Size.Y);
        }
  
    }
}
