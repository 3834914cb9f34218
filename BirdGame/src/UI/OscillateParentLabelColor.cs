/*
 * Cycles the font color of the nearest Label ancestor through a gradient, one full pass per
 * second. AddRainbow adds eight evenly spaced color stops to the gradient. Each frame, _Process
 * advances a time value wrapped to [0, 1) and samples the gradient at that point.
 */
namespace BirdGame.UI;

using Godot;
using WelteVikGodot.Core;

public partial class OscillateParentLabelColor : Node
{
    private readonly CachedAncestor<Label> _parentLabel = new();
    private Gradient _gradient = new();

    /// <summary>
    /// Position in the gradient, kept in [0, 1) by _Process.
    /// </summary>
    private float _time;
    
    private Label? Label => _parentLabel.GetOrNull(this);

    public void AddRainbow()
    {
        _gradient.AddPoint(0.0f / 7.0f, Colors.Red);
        _gradient.AddPoint(1.0f / 7.0f, Colors.Orange);
        _gradient.AddPoint(2.0f / 7.0f, Colors.Yellow);
        _gradient.AddPoint(3.0f / 7.0f, Colors.LightGreen);
        _gradient.AddPoint(4.0f / 7.0f, Colors.LightBlue);
        _gradient.AddPoint(5.0f / 7.0f, Colors.MediumOrchid);
        _gradient.AddPoint(6.0f / 7.0f, Colors.Violet);
        
        // Repeating the first color at offset 1 makes the end of the cycle match its start, so the
        // wrap back to 0 shows no jump.
        _gradient.AddPoint(7.0f / 7.0f, Colors.Red);
    }

    public override void _Process(double delta)
    {
        _time += (float)delta;
        // Wraps time into the gradient's offset range, e.g. 0.98 plus a 0.05 frame gives 1.03,
        // which becomes 0.03.
        _time %= 1;
        // Does nothing while no Label ancestor is found.
        Label?.AddThemeColorOverride("font_color", _gradient.Sample(_time));
    }
}
