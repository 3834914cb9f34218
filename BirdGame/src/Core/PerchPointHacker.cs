using Godot;

namespace BirdGame.Core;

public partial class PerchPointHacker : Node
{
}
