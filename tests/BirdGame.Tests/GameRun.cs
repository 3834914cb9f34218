using BirdGame.Core;
using Godot;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BirdGame.Tests;

/// <summary>
/// One run of the game as the host runs it: the stand-in SceneTree with GameCore at its root, frames pumped on
/// request, input delivered as a player's. Each run has a user folder of its own; disposing it quits the game.
/// </summary>
public sealed partial class GameRun : IDisposable
{
    public const double FrameSeconds = 1.0 / 60;

    public SceneTree Tree { get; } = new();
    public GameCore Core { get; }
    public GameCoreState State => Core.State;
    public string UserDirectory { get; }

    /// <param name="settingsJson">The settings file the player already has, if any.</param>
    public GameRun(string? settingsJson = null)
    {
        UserDirectory = NewUserDirectory();
        if (settingsJson != null)
        {
            File.WriteAllText(Path.Combine(UserDirectory, "settings.json"), settingsJson);
        }

        Core = new GameCore { Name = "GameCore" };
        Tree.Root.AddChild(Core);
        Step();
    }

    /// <summary>Points user:// at a new empty folder.</summary>
    private static string NewUserDirectory()
    {
        var path = Path.Combine(Path.GetTempPath(), "birdgame-run-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        System.Environment.SetEnvironmentVariable("BIRDGAME_USER_DIR", path);
        return path;
    }

    public void Step(int frames = 1)
    {
        for (var i = 0; i < frames; i++)
        {
            Tree.Step(FrameSeconds);
        }
    }

    /// <summary>Pumps frames until the condition holds; false if it never did within the frames given.</summary>
    public bool StepUntil(Func<bool> condition, int maxFrames = 600)
    {
        for (var i = 0; i < maxFrames && !condition(); i++)
        {
            Step();
        }

        return condition();
    }

    public T Node<T>(string path) where T : Node => Tree.Root.GetNode<T>(path);

    /// <summary>Clicks the button at the node path, as the host's `click` does, and lets a frame pass.</summary>
    public void Click(string path)
    {
        var button = Node<BaseButton>(path);
        if (!button.IsVisibleInTree() || button.Disabled)
        {
            throw new InvalidOperationException($"{path} can't be clicked");
        }

        button.EmitSignal(BaseButton.SignalName.ButtonDown);
        button.EmitSignal(BaseButton.SignalName.ButtonUp);
        button.EmitSignal(BaseButton.SignalName.Pressed);
        Step();
    }

    /// <summary>Presses an action for one frame, then releases it.</summary>
    public void Press(string action)
    {
        Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = true, Strength = 1 });
        Step();
        Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = false });
        Step();
    }

    /// <summary>Types the text into the focused control and presses Enter.</summary>
    public void Type(string text)
    {
        foreach (var character in text)
        {
            Input.ParseInputEvent(new InputEventKey { Unicode = character, Pressed = true });
        }

        Input.ParseInputEvent(new InputEventKey { Keycode = Key.Enter, PhysicalKeycode = Key.Enter, Pressed = true });
        Step();
    }

    /// <summary>Creates a game from the main menu, as a player does, and waits until the player is in it.</summary>
    public GameScreen HostGame()
    {
        Click("/root/GameCore/MainMenuScreen/Buttons/CreateGame");
        Click("/root/GameCore/PopupContainer/PopupRoot/CreateLobbyPopup/PanelContainer/VBoxContainer/HorizontalStack/VBoxContainer/CreateButton");
        if (!StepUntil(() => State.WorldState?.PlayerList.GetPlayerById(1) != null && !State.LoadingStatus.ShouldShowLoadingScrim))
        {
            throw new InvalidOperationException("the hosted game did not start");
        }

        return State.GameScreenProvider.Value;
    }

    public void Dispose()
    {
        Tree.Root.RemoveChild(Core);
        Core.Free();
    }
}
