// Stand-in for the Godot engine's C# API: SceneTree's multiplayer polling at Step.
namespace Godot;

public partial class SceneTree
{
    private void PollMultiplayer()
    {
    }
}

public partial class MultiplayerApi : RefCounted
{
}
