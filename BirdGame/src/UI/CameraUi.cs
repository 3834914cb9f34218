/*
 * Runs the camera overlay. On ready it subscribes to the save file's film events and stores the
 * matching unsubscriptions, which run when the node leaves the tree. A snap request captures the
 * viewport, scales it to this control's size and crops a square at the aspect-ratio spacer. It
 * then records the photo with the qualifying birds, points of interest and players in view,
 * updating sighting history. Each taken photo spawns a polaroid whose animation the shared
 * multiplex tween advances every frame. While visible, it refreshes the bird preview status every
 * 0.2 s if the preview upgrade is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using BirdGame.Core;
using BirdGame.Items;
using BirdGameData.Serialization;
using ExTween;
using ExTween.Tweens;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;

namespace BirdGame.UI;

public partial class CameraUi : ItemOverlay
{
    /// <summary>
    /// Holds every running polaroid animation side by side; _Process advances it each frame and
    /// clears it once done.
    /// </summary>
    private readonly MultiplexTween _multiplexTween = new();
    private readonly CachedNode<Control> _aspectRatioSpacer = new("HBoxContainer/AspectRatioSpacer");
    private readonly CachedNode<CameraBirdPreviewStatus> _currentBirdStatus = new("HBoxContainer/LeftColorRect/LeftPanel/CameraCurrentBirdStatus");

    private readonly ParentCore _core = new();
    private readonly CachedPackedScene<Polaroid> _polaroidPrefab = new("res://Scenes/UI/Polaroid.tscn");
    private readonly ParentWorldOwner _worldOwner = new();
    private System.Action? _onDestroy;
    /// <summary>
    /// Seconds until the next preview refresh. It counts down even while hidden, so the first
    /// visible frame after a long pause refreshes at once.
    /// </summary>
    private float _updateStatusCooldown;
    private GameCoreState CoreState => _core.State(this);
    private Control AspectRatioSpacer => _aspectRatioSpacer.Get(this);
    private WorldState State => _worldOwner.State(this);
    private CameraBirdPreviewStatus CurrentBirdStatus => _currentBirdStatus.Get(this);

    /// <summary>
    /// Both edges are inclusive, so a point lying exactly on the spacer's border counts as inside.
    /// </summary>
    private bool IsInLetterbox(Vector2 screenPoint)
    {
        var rect = AspectRatioSpacer.GetGlobalRect();
        return screenPoint.X >= rect.Position.X && screenPoint.X <= rect.End.X && screenPoint.Y >= rect.Position.Y &&
               screenPoint.Y <= rect.End.Y;
    }


    public override void _Ready()
    {
        CoreState.SerializedState.SaveFile.Film.PhotoTaken += OnPhotoTaken;
        CoreState.SerializedState.SaveFile.Film.RequestSnapPhoto += SnapPhoto;
        // The unsubscriptions are stored as an action so _ExitTree removes exactly the two
        // handlers added here.
        _onDestroy += () =>
        {
            CoreState.SerializedState.SaveFile.Film.PhotoTaken -= OnPhotoTaken;
            CoreState.SerializedState.SaveFile.Film.RequestSnapPhoto -= SnapPhoto;
        };
    }

    public override void _ExitTree()
    {
        _onDestroy?.Invoke();
    }

    public override void _Process(double delta)
    {
        // Tweens and the cooldown advance before the visibility check, so a polaroid animation
        // keeps running while the overlay is hidden.
        _multiplexTween.UpdateAndClearIfDone((float)delta);
        _updateStatusCooldown -= (float)delta;

        if (!IsVisibleInTree()) return;
        var inventory = CoreState.SerializedState.SaveFile.Inventory;
        CurrentBirdStatus.Visible =
            inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.CameraBirdPreview);

        // Throttles bird rating to once per 0.2 s; at 60 fps that is about every 12th frame rather
        // than every frame.
        if (_updateStatusCooldown < 0)
        {
            UpdateCurrentBirdStatus();
            _updateStatusCooldown = 0.2f;
        }
    }

    private void UpdateCurrentBirdStatus()
    {
        var saveFile = CoreState.SerializedState.SaveFile;
        if (!saveFile.Inventory.IsUpgradeEnabled(EquipmentUpgradeEnum.CameraBirdPreview)) return;

        var viewportScaleVector = CoreState.SerializedState.Settings.ViewportScaleVector();
        CurrentBirdStatus.Update(GetBirdsInView(saveFile, viewportScaleVector).ToList());
    }

    private void OnPhotoTaken(Photograph photograph)
    {
        var polaroid = _polaroidPrefab.LoadAndInstantiate();

        // Only the AddChild is deferred; the photograph, size and tweens are set at once on the
        // node before it joins the tree.
        CallDeferred(MethodName.AddChild, polaroid);
        polaroid.SetPhotograph(photograph);
        polaroid.DesiredSize = AspectRatioSpacer.Size / 2;

        TweenableFloat scale = new(() => polaroid.Scale.X, x => polaroid.Scale = new Vector2(x, x));
        TweenableFloat rotation = new(() => polaroid.Rotation, x => polaroid.Rotation = x);
        TweenableVector2 position = new(() => polaroid.Position, x => polaroid.Position = x);
        // Centred horizontally and pushed down by half the control's height. For example, a
        // 1000x600 control and a 200x200 polaroid give (400, 500), so it starts near the bottom
        // edge.
        var startPosition = Size / 2 - polaroid.DesiredSize / 2 + new Vector2(0, Size.Y / 2);
        var offPosition = Size;

        // Sets scale 2, the start position and a random tilt within ±π/8, then shows the polaroid.
        // It slides in 0.25 s to the bottom-right corner, straightening while the scale dips to
        // 0.8 and back to 1. Then it slides past the corner rotating toward π/4 and is freed.
        _multiplexTween.Add(new SequenceTween()
            .Add(scale.CallbackSetTo(2))
            .Add(position.CallbackSetTo(startPosition))
            .Add(rotation.CallbackSetTo(Global.DirtyRandom.NextFloat(-Mathf.Pi / 8, Mathf.Pi / 8)))
            .Add(new CallbackTween(() => polaroid.Visible = true))

            .Add(new MultiplexTween()
                .Add(position.TweenTo(offPosition - polaroid.DesiredSize, 0.25f, Ease.CubicFastSlow))
                .Add(rotation.TweenTo(0, 0.15f, Ease.Linear))
                .Add(new SequenceTween()
                    .Add(scale.TweenTo(0.8f, 0.15f, Ease.CubicFastSlow))
                    .Add(scale.TweenTo(1f, 0.15f, Ease.CubicSlowFast))))

            .Add(new MultiplexTween()
                .Add(position.TweenTo(offPosition, 0.25f, Ease.CubicSlowFast))
                .Add(rotation.TweenTo(Mathf.Pi / 4, 1f, Ease.Linear)))

            .Add(new CallbackTween(() => polaroid.QueueFree()))
        );
    }

    /// <summary>
    /// A world point with no screen projection is treated as not visible, before the letterbox
    /// test.
    /// </summary>
    public bool IsPointVisibleToCamera(Vector3 worldPoint, Vector2 screenScaleRatio)
    {
        var screenPoint = State.WorldToScreenPosition(worldPoint, screenScaleRatio);
        if (screenPoint is null) return false;
        return IsInLetterbox(screenPoint.Value);
    }

    private void SnapPhoto()
    {
        var viewport = State.TotalViewport;
        var camera = State.GetWorldCamera();
        var viewportScaleVector = CoreState.SerializedState.Settings.ViewportScaleVector();

        if (camera is null) return;
        if (viewport is null) return;

        var cameraCapacity = CoreState.SerializedState.SaveFile.FilmCapacity();
        // With the film full, only the failure event is raised; no image is captured and nothing
        // is counted.
        if (!CoreState.SerializedState.SaveFile.Film.CanTakePhoto(cameraCapacity))
        {
            CoreState.SerializedState.SaveFile.Film.InvokeFailed();
            return;
        }

        // The capture is resized to this control's size so that the spacer's coordinates line up
        // with image pixels.
        var image = viewport.GetTexture().GetImage();
        var size = GetSize().ToVector2I();
        image.Resize(size.X, size.Y);

        var bounds = AspectRatioSpacer;
        // The crop is square, using the spacer's width for both sides and its Position within its
        // parent. A spacer at (280, 0) that is 720 wide gives the region (280, 0, 720, 720), later
        // scaled to 512x512.
        Rect2I aspectRatioRect = new((Vector2I)bounds.Position, new Vector2I((int)bounds.Size.X, (int)bounds.Size.X));
        // A zero-width spacer ends the snap here, after the film check but before any counter,
        // film or history change.
        if (!aspectRatioRect.HasArea()) return;

        var croppedImage = image.GetRegion(aspectRatioRect);
        croppedImage.Resize(512, 512, Image.Interpolation.Cubic);

        Photograph photograph = new(
            croppedImage,
            new PhotoData(System.DateTime.Now, camera.GlobalPosition, camera.GlobalRotation, camera.Fov)
        );
        LocalClient.Print("Taking photo " + photograph.DesiredFileName);

        // The session count rises before the film stores the photo.
        CoreState.Session.Summary.NumberOfPicturesTaken++;

        CoreState.SerializedState.SaveFile.Film.TakePhoto(photograph, cameraCapacity);

        var saveFile = CoreState.SerializedState.SaveFile;
        // Only birds passing QualifiesForPhoto are attached and counted; shiny ones also raise the
        // shiny tally, and each is marked as seen in the world.
        foreach (var birdDescriptionWrapper in GetBirdsInView(saveFile, viewportScaleVector))
            if (birdDescriptionWrapper.Description.QualifiesForPhoto())
            {
                photograph.AddBird(birdDescriptionWrapper);
                saveFile.History.IncrementNumberOfSightings(birdDescriptionWrapper.BirdSpecies);
                if (birdDescriptionWrapper.Description.IsShiny)
                    saveFile.History.IncrementNumberOfShinySightings(birdDescriptionWrapper.BirdSpecies);
                State.MarkBirdAsSeen(birdDescriptionWrapper.Description.BirdInstanceId);
            }

        // Every point of interest in view is attached and marked seen, with no qualifying filter.
        foreach (var pointOfInterestDescription in State.GetPointsOfInterestInView(saveFile))
        {
            photograph.PointsOfInterest.Add(pointOfInterestDescription);
            saveFile.History.MarkSeenPointOfInterest(pointOfInterestDescription.Config);
        }

        foreach (var playerController in State.GetPlayersInView())
            photograph.Players.Add(playerController.PlayerName);

        // Stored once complete: the file is written on another thread from what the photo holds
        // by then, so the birds, sights and players must already be in it.
        PhotographDb.AddPhoto(photograph);
    }

    /// <summary>
    /// Rates birds against the spacer's global rect, the same rect the debug overlay rates against.
    /// </summary>
    private IEnumerable<BirdDescriptionWrapper> GetBirdsInView(SaveFile saveFile, Vector2 viewportScaleVector)
    {
        return State.RateBirdsInView(AspectRatioRect(), saveFile, viewportScaleVector);
    }

    public Rect2 AspectRatioRect()
    {
        return AspectRatioSpacer.GetGlobalRect();
    }

    /// <summary>
    /// Needs no per-item setup; the overlay works from its own cached nodes.
    /// </summary>
    public override void SetupWithItem(ClientItem item)
    {
    }
}
