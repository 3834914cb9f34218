using BirdGame.Core;
using BirdGame.UI;
using BirdGameData.Serialization;
using Godot;

namespace BirdGame.Tests;

/// <summary>Steps of the menus area: popups, the settings screen, finding controls.</summary>
public sealed partial class GameRun
{
    public const string PopupRoot = "/root/GameCore/PopupContainer/PopupRoot";

    public PopupController? TopPopup => State.PopupManager.TopPopup;

    /// <summary>Consents to telemetry at the first start's question, then hosts a game and lets the player load in.</summary>
    public GameScreen HostGameAfterConsent()
    {
        Click(Lobby.TelemetryTests.ConsentButtons + "Consent");
        var screen = HostGame();
        Step(15);
        return screen;
    }

    /// <summary>
    /// Opens the pause menu (in game) with one settings tab in it, as the PauseMenu scene holds its tabs: a
    /// SettingsPanel of the category and the PauseMenuTabButton that owns it.
    /// </summary>
    public SettingsPanel OpenSettingsTab(SettingsCategoryType category)
    {
        Press("pause");
        var menu = (PauseMenuUi)TopPopup!;
        var panel = new SettingsPanel { Name = category + "Panel", Category = category };
        menu.AddChild(panel);
        var tab = new PauseMenuTabButton { Name = category + "Tab" };
        tab.Set("_ownedPanel", panel);
        menu.AddChild(tab);
        Step(2);
        return panel;
    }

    /// <summary>
    /// Places an interactable (a shop, a cosmetics stand) in the level as the level scene holds it and walks
    /// the local player into its interact volume: physics reports no overlap, so the volume's body_entered
    /// is raised as the engine would.
    /// </summary>
    public void WalkUpTo(Node3D interactable)
    {
        Node<Node>(WorldPath + "/LevelFunctional").AddChild(interactable);
        interactable.GetNode<Area3D>("InteractDistanceVolume")
            .EmitSignal(Area3D.SignalName.BodyEntered, Node<Node3D>(WorldPath + "/1"));
        Step();
    }

    public void WalkUpAndInteract(Node3D interactable)
    {
        WalkUpTo(interactable);
        Press("interact");
    }

    /// <summary>The first node of type T under root (depth first) that matches.</summary>
    public static T Find<T>(Node root, Func<T, bool>? match = null) where T : Node =>
        FindAll(root, match).FirstOrDefault() ?? throw new InvalidOperationException($"no {typeof(T).Name} found under {root.Name}");

    public static bool Has<T>(Node root, Func<T, bool>? match = null) where T : Node => FindAll(root, match).Any();

    public static IEnumerable<T> FindAll<T>(Node root, Func<T, bool>? match = null) where T : Node
    {
        foreach (var child in root.GetChildren())
        {
            if (child is T t && (match == null || match(t)))
            {
                yield return t;
            }

            foreach (var found in FindAll(child, match))
            {
                yield return found;
            }
        }
    }

    /// <summary>Presses and releases an input (a key, a mouse button...), a frame each.</summary>
    public void Press(InputEvent press, InputEvent release)
    {
        Input.ParseInputEvent(press);
        Step();
        Input.ParseInputEvent(release);
        Step();
    }

    /// <summary>A key press carries both the key and its physical key, as a keyboard's does.</summary>
    public void PressKey(Key key) =>
        Press(new InputEventKey { Keycode = key, PhysicalKeycode = key, Pressed = true }, new InputEventKey { Keycode = key, PhysicalKeycode = key });

    /// <summary>Presses a button as a click does, and lets a frame pass.</summary>
    public void Click(BaseButton button) => Click(button.GetPath().ToString());
}
