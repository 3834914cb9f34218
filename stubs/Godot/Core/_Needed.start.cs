// Stand-in for the Godot engine's C# API: Node.PropagateNotification, which the host uses to pass on the window's close request.
namespace Godot;

public partial class Node
{
    /// <summary>Sends the notification to this node, then to its descendants, parents first.</summary>
    public void PropagateNotification(int what)
    {
        _Notification(what);
        foreach (Node child in _children.ToArray())
            child.PropagateNotification(what);
    }
}
