// Stand-in for the Godot engine's C# API: SceneTree's delivery of queued input events at Step.
namespace Godot;

public partial class SceneTree
{
    /// <summary>Set by Viewport.SetInputAsHandled while an event is delivered.</summary>
    internal bool InputHandled { get; set; }

    /// <summary>
    /// Each queued event updates Input, then goes in Godot's order to _Input (last node first), the focused
    /// control's GUI input, _ShortcutInput, _UnhandledKeyInput and _UnhandledInput, until one marks it handled.
    /// </summary>
    private void DeliverInput()
    {
        foreach (InputEvent @event in Input.TakeQueued())
        {
            Input.Update(@event);
            InputHandled = false;
            List<Node> nodes = AllNodes();
            nodes.Reverse();
            if (Deliver(nodes, n => n.InputEnabled, n => n._Input(@event)))
                continue;
            if (!Root.GuiDisableInput && Root.GuiInput(@event))
                continue;
            if (@event is InputEventKey or InputEventJoypadButton or InputEventAction
                && Deliver(nodes, n => n.ShortcutInputEnabled, n => n._ShortcutInput(@event)))
                continue;
            if (@event is InputEventKey && Deliver(nodes, n => n.UnhandledKeyInputEnabled, n => n._UnhandledKeyInput(@event)))
                continue;
            Deliver(nodes, n => n.UnhandledInputEnabled, n => n._UnhandledInput(@event));
        }
        InputHandled = false;
    }

    private bool Deliver(List<Node> nodes, Func<Node, bool> enabled, Action<Node> call)
    {
        foreach (Node node in nodes)
        {
            if (!GodotObject.IsInstanceValid(node) || !node.IsInsideTree() || !enabled(node) || !node.CanProcess())
                continue;
            call(node);
            if (InputHandled)
                return true;
        }
        return false;
    }
}
