using BirdGame.Birds;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

/// <summary>
/// A little note over a bird's head that shows while the bird is calling; it pops in when the
/// call starts.
/// </summary>
public partial class TweetIndicator3D : Node3D
{
    private const float PopInSeconds = 0.15f;

    private readonly CachedAncestor<Bird> _bird = new();
    private float _shownFor;

    public override void _Ready()
    {
        Visible = false;
    }

    public override void _Process(double delta)
    {
        var bird = _bird.GetOrNull(this);
        var isTweeting = bird != null && bird.IsTweeting();
        if (!isTweeting)
        {
            Visible = false;
            _shownFor = 0;
            return;
        }

        Visible = true;
        _shownFor += (float)delta;
        var scale = Mathf.Min(_shownFor / PopInSeconds, 1f);
        Scale = new Vector3(scale, scale, scale);
    }
}
