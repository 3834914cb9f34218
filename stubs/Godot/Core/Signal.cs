// Stand-in for the Godot engine's C# API: Signal and the awaiter that ToSignal returns.
using System.Runtime.CompilerServices;

namespace Godot;

/// <summary>Completes when the source emits the signal once; the continuation runs inside that emission.</summary>
public partial class SignalAwaiter : INotifyCompletion
{
    private bool _completed;
    private Variant[] _result = System.Array.Empty<Variant>();
    private Action? _continuation;

    public SignalAwaiter(GodotObject source, StringName signal, GodotObject target)
    {
        source.ConnectHandler(signal, new SignalHandler(OnSignal, oneShot: true));
    }

    public bool IsCompleted => _completed;

    public SignalAwaiter GetAwaiter() => this;

    public Variant[] GetResult() => _result;

    public void OnCompleted(Action continuation)
    {
        if (_completed)
            continuation();
        else
            _continuation = continuation;
    }

    private void OnSignal(Variant[] args)
    {
        _completed = true;
        _result = args;
        Action? continuation = _continuation;
        _continuation = null;
        continuation?.Invoke();
    }
}
