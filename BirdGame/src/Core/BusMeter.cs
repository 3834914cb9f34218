/*
 * Shows a bus's name and linear volume, plus a live level drawn from an AudioEffectCapture that
 * Initialize appends to that bus. Each physics tick reads the capture's average volume into a 0–1
 * progress bar. The capture is removed when the control leaves the tree.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class BusMeter : Control
{
    private readonly CachedNode<Label> _label = new("Label");

    private readonly CachedNode<ProgressBar> _progressBar = new("ProgressBar");

    private AudioEffectCapture _capture = new();

    private int _busIndex;

    private int? _captureEffectIndex;

    public void Initialize(int busIndex)
    {
        _label.Get(this).Text = AudioServer.GetBusName(busIndex) + " " + AudioServer.GetBusVolumeLinear(busIndex).ToString("F2");
        _busIndex = busIndex;
        _progressBar.Get(this).MaxValue = 1;
        _progressBar.Get(this).MinValue = 0;
        _progressBar.Get(this).Step = .001f;
        _capture = new();
        // Read before adding because the effect is appended, so on a bus with two effects the
        // capture lands at index 2.
        _captureEffectIndex = AudioServer.GetBusEffectCount(busIndex);
        AudioServer.AddBusEffect(busIndex, _capture);
    }

    public override void _ExitTree()
    {
        // Searches by reference, since effects added or removed elsewhere can shift the capture's
        // position.
        for (int i = 0; i < AudioServer.GetBusEffectCount(_busIndex); i++)
        {
            if (AudioServer.GetBusEffect(_busIndex, i) == _capture)
            {
                AudioServer.RemoveBusEffect(_busIndex, i);
                break;
            }
        }
    }

    public override void _PhysicsProcess(double delta)
    {
        if (_capture.GetAverageLinearVolume() is float volume)
        {
            _progressBar.Get(this).Value = volume;
        }
    }
}
