// Stand-in for the Godot engine's C# API: AnimationPlayer. Animations aren't loaded, so nothing moves: it keeps
// the animation it was told to play and plays it for Godot's default animation length (one second).
namespace Godot;

public partial class AnimationMixer : Node
{
    public event Action<StringName> AnimationFinished { add => AddSignalHandler(SignalName.AnimationFinished, value); remove => RemoveSignalHandler(SignalName.AnimationFinished, value); }

    public event Action<StringName> AnimationStarted { add => AddSignalHandler(SignalName.AnimationStarted, value); remove => RemoveSignalHandler(SignalName.AnimationStarted, value); }

    public new partial class SignalName : Node.SignalName
    {
        public static readonly StringName AnimationFinished = "animation_finished";
        public static readonly StringName AnimationStarted = "animation_started";
    }
}

public partial class AnimationPlayer : AnimationMixer
{
    /// <summary>Godot's default Animation length.</summary>
    private const double DefaultLength = 1.0;

    private string _current = "";
    private int _session;

    public float SpeedScale { get; set; } = 1f;

    public string Autoplay { get; set; } = "";

    /// <summary>The animation playing, or "" when stopped.</summary>
    public string CurrentAnimation
    {
        get => _current;
        set
        {
            if (string.IsNullOrEmpty(value))
                Stop();
            else
                Play(value);
        }
    }

    /// <summary>The last animation played, kept after it stops.</summary>
    public string AssignedAnimation { get; set; } = "";

    public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1f, bool fromEnd = false)
    {
        string animation = name is null || string.IsNullOrEmpty(name.ToString()) ? AssignedAnimation : name.ToString();
        if (string.IsNullOrEmpty(animation))
            return;
        int session = ++_session;
        _current = animation;
        AssignedAnimation = animation;
        EmitSignal(SignalName.AnimationStarted, (StringName)animation);
        if (!IsInsideTree())
            return;
        float speed = Math.Abs(SpeedScale * customSpeed);
        GetTree().CreateTimer(DefaultLength / Math.Max(speed, 0.01f)).Timeout += () =>
        {
            if (session != _session)
                return;
            _current = "";
            EmitSignal(SignalName.AnimationFinished, (StringName)animation);
        };
    }

    public void Stop(bool keepState = false)
    {
        _session++;
        _current = "";
    }

    public bool IsPlaying() => _current.Length > 0;

    private protected override void OnEnterTree()
    {
        base.OnEnterTree();
        if (!string.IsNullOrEmpty(Autoplay) && !IsPlaying())
            Play(Autoplay);
    }
}
