// Stand-in for the Godot engine's C# API: SceneTree's delivery of queued input events at Step.
namespace Godot;

public partial class SceneTree
{
    private void DeliverInput()
    {
    }
}
