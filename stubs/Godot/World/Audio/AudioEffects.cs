// Stand-in for the Godot engine's C# API: audio effects. Nothing is mixed, so a capture never holds frames.
namespace Godot;

public partial class AudioEffect : Resource
{
}

public partial class AudioEffectCapture : AudioEffect
{
    public int GetFramesAvailable() => 0;

    public bool CanGetBuffer(int frames) => frames <= GetFramesAvailable();

    /// <summary>The next frames, or none when fewer than <paramref name="frames"/> are held.</summary>
    public Vector2[] GetBuffer(int frames) => System.Array.Empty<Vector2>();
}
