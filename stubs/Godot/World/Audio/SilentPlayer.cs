// Stand-in for the Godot engine's C# API: the playing state that AudioStreamPlayer and AudioStreamPlayer3D share.
namespace Godot;

/// <summary>
/// Plays a stream silently: keeps its playback, and reports the end once the stream's length
/// (at the pitch scale) has passed in the tree's time.
/// </summary>
internal sealed class SilentPlayer
{
    private readonly Node _owner;
    private readonly Action _finished;
    private int _session;

    public SilentPlayer(Node owner, Action finished)
    {
        _owner = owner;
        _finished = finished;
    }

    public AudioStream Stream;
    public float PitchScale = 1f;
    public AudioStreamPlayback Playback { get; private set; }
    public bool Playing { get; private set; }

    public void Play(float fromPosition)
    {
        if (Stream == null || !_owner.IsInsideTree())
            return;
        int session = ++_session;
        Playing = true;
        Playback = Stream.CreatePlayback();
        if (Stream.IsEndless)
            return;
        double remaining = Math.Max(0, Stream.GetLength() - fromPosition) / Math.Max(PitchScale, 0.01f);
        _owner.GetTree().CreateTimer(remaining).Timeout += () =>
        {
            if (session != _session || !Playing)
                return;
            Stop();
            _finished();
        };
    }

    public void Stop()
    {
        _session++;
        Playing = false;
        Playback = null;
    }
}
