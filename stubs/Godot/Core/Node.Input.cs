// Stand-in for the Godot engine's C# API: Node's input virtuals, called by SceneTree.Step for delivered events.
namespace Godot;

public partial class Node
{
    public virtual void _Input(InputEvent @event)
    {
    }

    public virtual void _ShortcutInput(InputEvent @event)
    {
    }

    public virtual void _UnhandledInput(InputEvent @event)
    {
    }

    public virtual void _UnhandledKeyInput(InputEvent @event)
    {
    }
}
