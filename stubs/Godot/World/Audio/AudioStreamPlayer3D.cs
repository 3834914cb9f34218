// Stand-in for the Godot engine's C# API: AudioStreamPlayer3D and AudioListener3D (silent; values are kept).
namespace Godot;

public partial class AudioStreamPlayer3D : Node3D
{
    private readonly SilentPlayer _player;

    public AudioStreamPlayer3D()
    {
        _player = new SilentPlayer(this, () => EmitSignal(SignalName.Finished));
    }

    public event Action Finished { add => AddSignalHandler(SignalName.Finished, value); remove => RemoveSignalHandler(SignalName.Finished, value); }

    public AudioStream Stream
    {
        get => _player.Stream;
        set
        {
            _player.Stop();
            _player.Stream = value;
        }
    }

    public float VolumeDb { get; set; }

    public float VolumeLinear
    {
        get => Mathf.DbToLinear(VolumeDb);
        set => VolumeDb = Mathf.LinearToDb(value);
    }

    public float PitchScale
    {
        get => _player.PitchScale;
        set => _player.PitchScale = value;
    }

    public bool Autoplay { get; set; }

    public StringName Bus { get; set; } = "Master";

    /// <summary>
    /// Only stored: the silent player keeps one playback, so a second Play restarts it even above
    /// 1, whereas Godot overlaps up to this many sounds at once.
    /// </summary>
    public int MaxPolyphony { get; set; } = 1;

    public float UnitSize { get; set; } = 10f;

    /// <summary>0 means no limit.</summary>
    public float MaxDistance { get; set; }

    public void Play(float fromPosition = 0f) => _player.Play(fromPosition);

    public void Stop() => _player.Stop();

    public bool IsPlaying() => _player.Playing;

    public AudioStreamPlayback GetStreamPlayback() => _player.Playback;

    private protected override void OnEnterTree()
    {
        base.OnEnterTree();
        if (Autoplay)
            Play();
    }

    private protected override void OnExitTree()
    {
        base.OnExitTree();
        Stop();
    }

    public new partial class SignalName : Node3D.SignalName
    {
        public static readonly StringName Finished = "finished";
    }
}

/// <summary>Where 3D sound is heard from: the viewport's current one.</summary>
public partial class AudioListener3D : Node3D
{
    public void MakeCurrent()
    {
        Viewport viewport = GetViewport();
        if (viewport != null)
            viewport.CurrentAudioListener3D = this;
    }
}
