// Stand-in for the Godot engine's C# API: SceneTree's multiplayer, polled at Step.
namespace Godot;

public partial class SceneTree
{
    private MultiplayerApi? _multiplayer;

    public MultiplayerApi GetMultiplayer(NodePath? forPath = null)
    {
        if (_multiplayer == null)
        {
            _multiplayer = MultiplayerApi.CreateDefaultInterface();
            _multiplayer.Tree = this;
        }
        return _multiplayer;
    }

    public bool MultiplayerPoll { get; set; } = true;

    private void PollMultiplayer()
    {
        if (MultiplayerPoll)
            _multiplayer?.Poll();
    }
}
