// Stand-in for the Godot engine's C# API: SceneTree's tweens, advanced at Step.
namespace Godot;

public partial class SceneTree
{
    private void ProcessTweens(double delta, bool physics)
    {
    }
}
