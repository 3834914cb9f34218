using System.Linq;
using BirdGame.Birds;
using BirdGame.Core;
using BirdGame.Items;
using BirdGame.UI;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Tests;

public sealed partial class GameRun
{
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
        // The level's floor would hold the player up; physics reports no floor, so they are kept where they stand.
        var player = State.WorldState.PlayerList.GetPlayerById(1);
        var standing = player.GlobalPosition;
        Tree.ProcessFrame += () =>
        {
            if (GodotObject.IsInstanceValid(player))
            {
                player.GlobalPosition = standing;
                player.Velocity = Vector3.Zero;
            }
        };
        var window = (Vector2)DisplayServer.WindowGetSize();
        var overlay = Node<CameraUi>("/root/GameCore/GameScreen/UI/ItemOverlayRoot/CameraUI");
        overlay.Size = window;
        var frame = overlay.GetNode<Control>("HBoxContainer/AspectRatioSpacer");
        frame.Position = new Vector2((window.X - window.Y) / 2, 0);
        frame.Size = new Vector2(window.Y, window.Y);
        // CameraRollPopup.tscn holds a strip of slots, each with a polaroid, listed in an exported field: here the
        // main one and one on each side.
        State.PopupManager.PopupRequested += (popup, _) =>
        {
            if (popup is CameraRollPopup)
            {
                var polaroids = new List<NodePath>();
                foreach (var (slot, polaroid) in new[] { ("Slot5", "Polaroid"), ("Slot6", "MainPolaroid"), ("Slot7", "Polaroid") })
                {
                    popup.GetNode<Control>("Stack/AnchorAspectFitter/Container/" + slot).AddChild(new Polaroid { Name = polaroid });
                    polaroids.Add($"Stack/AnchorAspectFitter/Container/{slot}/{polaroid}");
                }

                popup.Set("_polaroidPaths", Variant.From(polaroids.ToArray()));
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

    /// <summary>Places a bird in view, takes a photo of it and removes it again (as the host does).</summary>
    public void TakePhotoOfABird(BirdSpeciesEnum species, float distance)
    {
        var bird = PlaceBirdInView(species, distance);
        TakePhoto();
        State.WorldState.HostRemoveBird(bird.BirdId!.Value);
        Step();
    }

    /// <summary>
    /// Raises the camera, zooms to the notch given, takes a photo and lowers the camera again, as a player does with
    /// the mouse buttons and wheel.
    /// </summary>
    public void TakePhoto(int zoomNotch = 1)
    {
        // The camera item is one object for the whole process: it may still be raised, and keeps its zoom, from an
        // earlier game. Zooming all the way out first starts from a known notch.
        if (State.WorldState.Hotbar.CurrentItem is ClientItemWithScope { IsScoped: true })
        {
            Press("secondary_action");
        }

        Press("secondary_action");
        for (var i = 0; i < CameraItem.BaseZoomNotches; i++)
        {
            Press("zoom_out");
        }

        for (var i = 0; i < zoomNotch; i++)
        {
            Press("zoom_in");
        }

        Step(10);
        var film = State.SerializedState.SaveFile.Film;
        var taken = film.PhotoCount();
        var written = 0;
        void Written() => written++;
        PhotographDb.SavePhotoFinished += Written;
        Press("primary_action");
        // The file is written in the background; waiting for it keeps the write from outliving the game.
        StepUntil(() => written >= film.PhotoCount() - taken);
        PhotographDb.SavePhotoFinished -= Written;
        Press("secondary_action");
    }
}
