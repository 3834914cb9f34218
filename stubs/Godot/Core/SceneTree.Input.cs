// Stand-in for the Godot engine's C# API: SceneTree's delivery of queued input events at Step.
namespace Godot;

public partial class SceneTree
{
    /// <summary>Each queued event updates Input, then goes through the root viewport (which passes it on as Godot's does).</summary>
    private void DeliverInput()
    {
        foreach (InputEvent @event in Input.TakeQueued())
        {
            Input.Update(@event);
            Root.DeliverInputLocally(@event);
        }
    }
}
