using System.Linq;
using BirdGame.Birds;
using BirdGame.Core;
using BirdGame.UI;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Tests;

public sealed partial class GameRun
{
    public const string CameraRollMainPolaroid = "Stack/AnchorAspectFitter/Container/Slot6/MainPolaroid";

    /// <summary>
    /// Hosts a game, answers the telemetry question and adds what GameScreen.tscn and CameraUI.tscn would hold for
    /// photos: the viewport that photos are captured from, and the overlay laid out over the window with a square
    /// frame in its middle.
    /// </summary>
    public GameScreen HostGameWithCamera()
    {
        var screen = HostGame();
        Click("/root/GameCore/PopupContainer/PopupRoot/TelemetryModal/Panel/VBoxContainer/HBoxContainer/Deny");
        screen.AddChild(new TotalViewport());
        var window = (Vector2)DisplayServer.WindowGetSize();
        var overlay = Node<CameraUi>("/root/GameCore/GameScreen/UI/ItemOverlayRoot/CameraUI");
        overlay.Size = window;
        var frame = overlay.GetNode<Control>("HBoxContainer/AspectRatioSpacer");
        frame.Position = new Vector2((window.X - window.Y) / 2, 0);
        frame.Size = new Vector2(window.Y, window.Y);
        // CameraRollPopup.tscn lists its strip of polaroids in an exported field: here the main one and one on each side.
        State.PopupManager.PopupRequested += (popup, _) =>
        {
            if (popup is CameraRollPopup)
            {
                popup.Set("_polaroidPaths", Variant.From(new NodePath[]
                {
                    "Stack/AnchorAspectFitter/Container/Slot5/Polaroid",
                    CameraRollMainPolaroid,
                    "Stack/AnchorAspectFitter/Container/Slot7/Polaroid",
                }));
            }
        };
        Step();
        return screen;
    }

    /// <summary>Spawns a bird (as the host does) in front of the player's camera, at the distance given.</summary>
    public Bird PlaceBirdInView(BirdSpeciesEnum species, float distance)
    {
        var world = State.WorldState;
        var camera = world.GetWorldCamera();
        var id = world.HostSpawnSpecificBird(species, camera.GlobalPosition + camera.GlobalTransform.Basis * Vector3.Forward * distance);
        Bird? bird = null;
        StepUntil(() => (bird = world.BirdAiClient.AllInstantiatedBirds().OfType<Bird>().FirstOrDefault(b => b.BirdId == id)) != null);
        // Bird.tscn holds the bird's visuals under a BillboardTransform, which carries them with the bird.
        bird!.GetNode<BillboardTransform>("Billboard");
        return bird;
    }

    /// <summary>
    /// Walks up to a Develop-o-Tron and presses interact, as a player does, then presses interact (continue) until
    /// the development popup has closed. The level scene would hold the machine; physics reports no bodies, so the
    /// player's entering its interact volume is raised here as the engine would.
    /// </summary>
    public void DevelopFilmAtTheMachine()
    {
        var world = State.GameScreenProvider.Value.World;
        var machine = new DevelopOTron();
        world.AddChild(machine);
        var volume = machine.GetNode<Area3D>("InteractDistanceVolume");
        volume.EmitSignal(Area3D.SignalName.BodyEntered, State.WorldState.PlayerList.GetPlayerById(1));
        Press("interact");
        for (var i = 0; i < 20 && State.PopupManager.TopPopup is DevelopUi; i++)
        {
            Step(30);
            Press("interact");
        }

        machine.QueueFree();
        Step();
    }

    /// <summary>Raises the camera, takes a photo and lowers it again, as a player does with the mouse buttons.</summary>
    public void TakePhoto()
    {
        Press("secondary_action");
        Press("primary_action");
        Press("secondary_action");
    }
}
