// Stand-in for the Godot engine's C# API: AnimationPlayer. Animations aren't loaded, so nothing moves: it keeps
// the animation it was told to play and plays it for Godot's default animation length (one second).
namespace Godot;

public partial class AnimationMixer : Node
{
}

public partial class AnimationPlayer : AnimationMixer
{
    /// <summary>Godot's default Animation length.</summary>
    private const double DefaultLength = 1.0;

    private string _current = "";
    private int _session;

    public float SpeedScale { get; set; } = 1f;

    /// <summary>The animation playing, or "" when stopped.</summary>
    public string CurrentAnimation => _current;

    public void Play(StringName name, double customBlend = -1, float customSpeed = 1f, bool fromEnd = false)
    {
        string animation = name.ToString();
        int session = ++_session;
        _current = animation;
        if (!IsInsideTree())
            return;
        float speed = Math.Abs(SpeedScale * customSpeed);
        GetTree().CreateTimer(DefaultLength / Math.Max(speed, 0.01f)).Timeout += () =>
        {
            if (session == _session)
                _current = "";
        };
    }

    public bool IsPlaying() => _current.Length > 0;
}
