/*
 * Shows one bird species' visuals in a SubViewport and lets the user adjust that species'
 * dimension fields through cloned drag-offset controls. Initialize keeps the field's parent
 * BirdSpecies and builds a control for each Vector2 or float subfield, recursing into
 * BirdDimensionsForPose<> fields. Each edit writes back to the field and refits the camera FOV.
 * The bird is instantiated lazily on first read of the BirdVisuals property, attached to the spawn
 * point, handed to the overlay and put into the first pose. Pose buttons cycle through the pose
 * list, and each physics tick recentres the camera swivel on the bird and redraws the overlay;
 * Initialize has to set the species before _Ready, or _Ready only logs an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGame.Birds;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using ExTween;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.ConfigEditor;

public partial class BirdDimensionsEditor : FieldEditor
{
    /// <summary>
    /// Camera inside the SubViewport; ResetCameraFov overwrites its Fov.
    /// </summary>
    private readonly CachedNode<Camera3D> _camera = new(new NodePath("WorldOwner/SubViewport/CameraSwivel/Camera3D"));
    /// <summary>
    /// Parent of the camera, rotated by the "Camera" control and moved in X and Y every physics
    /// tick to follow the bird centre.
    /// </summary>
    private readonly CachedNode<Node3D> _cameraSwivel = new(new NodePath("WorldOwner/SubViewport/CameraSwivel"));
    private readonly CachedNode<Button> _nextPoseButton = new(new NodePath("HStack/NextPoseButton"));

    private readonly CachedNode<BirdCenterAndSizeEditorOverlay> _overlay = new(
        new NodePath("HStack/ViewportTextureRect/Overlay")
    );

    private readonly CachedNode<Button> _previousPoseButton = new(new NodePath("HStack/PreviousPoseButton"));

    /// <summary>
    /// Parent node for the lazily created bird visuals.
    /// </summary>
    private readonly CachedNode<Node3D> _spawnPoint = new(new NodePath("WorldOwner/SubViewport/SpawnPoint"));
    private readonly CachedNode<SubViewport> _viewport = new(new NodePath("WorldOwner/SubViewport"));
    /// <summary>
    /// Set only by Initialize when the parent instance is a BirdSpecies; while null no visuals can
    /// be created and every bird-dependent step is skipped.
    /// </summary>
    private BirdSpecies _birdSpecies;
    private ConfigField _configField;
    /// <summary>
    /// Index into PoseFunctions(false); ChangePose wraps it into range.
    /// </summary>
    private int _poseIndex;
    /// <summary>
    /// Cache behind the BirdVisuals property; once set it is returned unchanged.
    /// </summary>
    private BirdVisuals _underlyingBirdVisuals;

    private SubViewport SubViewport => _viewport.Get(this);
    private Camera3D Camera => _camera.Get(this);

    /// <summary>
    /// Every read may instantiate the bird, so even a null check on this property can create the
    /// visuals as a side effect.
    /// </summary>
    private BirdVisuals BirdVisuals => GetOrCreateBirdVisualsIfPossible();

    /// <summary>
    /// Each action sets an animation, then a direction, then calls SetPoseToCurrent to apply both.
    /// With showDebugPoses false it yields six poses (three idle, fly, soar, sideways); true
    /// inserts three more for nine. This class only passes false.
    /// </summary>
    private static IEnumerable<Action<BirdVisuals>> PoseFunctions(bool showDebugPoses)
    {
        yield return visuals =>
        {
            visuals.AnimateIdle();
            visuals.SetDirection(new BirdDirection(MathF.PI * 1.5f, 0.5f * MathF.PI, 0f));
            visuals.SetPoseToCurrent();
        };
        yield return visuals =>
        {
            visuals.AnimateIdle();
            visuals.SetDirection(new BirdDirection(0.5f * MathF.PI, 0f, 0f));
            visuals.SetPoseToCurrent();
        };
        yield return visuals =>
        {
            visuals.AnimateIdle();
            visuals.SetDirection(new BirdDirection(MathF.PI, 0.5f * MathF.PI, 0f));
            visuals.SetPoseToCurrent();
        };

        if (showDebugPoses)
        {
            yield return visuals =>
            {
                visuals.AnimateIdle();
                visuals.SetDirection(new BirdDirection(0, 0f, 0f));
                visuals.SetPoseToCurrent();
            };
        }

        yield return visuals =>
        {
            visuals.AnimateFly();
            visuals.SetDirection(new BirdDirection(MathF.PI, 0f, 0f));
            visuals.SetPoseToCurrent();
        };

        if (showDebugPoses)
        {
            yield return visuals =>
            {
                visuals.AnimateFly();
                visuals.SetDirection(new BirdDirection(0, 0f, 0f));
                visuals.SetPoseToCurrent();
            };
        }

        yield return visuals =>
        {
            visuals.AnimateSoar();
            visuals.SetDirection(new BirdDirection(0f, 0f, 0f));
            visuals.SetPoseToCurrent();
        };

        yield return visuals =>
        {
            visuals.AnimateSideways();
            visuals.SetDirection(new BirdDirection(0f, -MathF.PI * 0.5f, 0f));
            visuals.SetPoseToCurrent();
        };

        if (showDebugPoses)
        {
            yield return visuals =>
            {
                visuals.AnimateSideways();
                visuals.SetDirection(new BirdDirection(MathF.PI, -MathF.PI * 0.5f, 0f));
                visuals.SetPoseToCurrent();
            };
        }
    }

    /// <summary>
    /// Stores the field, then returns early without building controls when its parent is not a
    /// BirdSpecies, leaving _birdSpecies null.
    /// </summary>
    public override void Initialize(ConfigField configField)
    {
        _configField = configField;
        if (configField.ParentInstance is not BirdSpecies birdSpecies)
        {
            return;
        }

        _birdSpecies = birdSpecies;

        // Used only as a template: each editable subfield gets a duplicate, and the template
        // itself is freed once all duplicates exist.
        var offsetControl = GetNode<BirdDimensionsOffsetControl>("OffsetControl");
        foreach (var configSubfield in configField.GetSubfields())
        {
            // The chain starts with the root member name, which later decides in which poses the
            // control is shown.
            CreateEditorForField(configSubfield, offsetControl, [configSubfield.RealMemberName]);
        }

        offsetControl.QueueFree();
    }

    /// <summary>
    /// Recurses through BirdDimensionsForPose&lt;&gt; fields, adds a control for Vector2 and float
    /// leaves, and ignores every other type.
    /// </summary>
    private void CreateEditorForField(ConfigField field, BirdDimensionsOffsetControl offsetEditor,
        List<string> memberNameChain)
    {
        if (Reflection.IsGenericOf(field.AssociatedType, typeof(BirdDimensionsForPose<>)))
        {
            foreach (var fieldSubfield in field.GetSubfields())
            {
                // A new list per subfield, so sibling calls never share or append to the same
                // chain.
                var subMemberNameChain = new List<string>();
                subMemberNameChain.AddRange(memberNameChain);
                subMemberNameChain.Add(fieldSubfield.RealMemberName);
                CreateEditorForField(fieldSubfield, offsetEditor, subMemberNameChain);
            }

            return;
        }

        if (field.AssociatedType == typeof(Vector2))
        {
            // Duplicate returns a plain Node; if it is not the expected control type, this field
            // gets no editor.
            if (offsetEditor.Duplicate() is not BirdDimensionsOffsetControl newOffsetEditor)
            {
                return;
            }

            // Arguments are the label, a callback that receives a drag offset, a reset action and
            // a getter for the current value.
            newOffsetEditor.Initialize(field.HumanReadableName,
                offset =>
                {
                    var value = field.GetValue();
                    switch (value)
                    {
                        case Vector2 vector2:
                        {
                            // Y is negated before use; e.g. offset (200, -100) becomes (200, 100)
                            // and adds (0.02, 0.01) to the stored vector.
                            offset = offset with { Y = -offset.Y };
                            var updated = vector2 + offset / 10000f;
                            field.SetValue(updated);
                            // The dimensions changed, so the camera is refit to the bird's new
                            // rating.
                            ResetCameraFov();
                            break;
                        }
                    }
                },
                () => { field.SetValue(Vector2.Zero); },
                field.GetValue);
            // The provider is re-evaluated later against the bird's current animation and pose.
            newOffsetEditor.ShouldBeVisible.SetProvider(GetVisibilityProvider(memberNameChain));
            AddChild(newOffsetEditor);
            return;
        }

        if (field.AssociatedType == typeof(float))
        {
            if (offsetEditor.Duplicate() is not BirdDimensionsOffsetControl newOffsetEditor)
            {
                return;
            }

            newOffsetEditor.Initialize(field.HumanReadableName,
                offset =>
                {
                    var value = field.GetValue();
                    switch (value)
                    {
                        case float @float:
                        {
                            offset = offset with { Y = -offset.Y };
                            // Only the negated Y drag is used and X is ignored; e.g. offset.Y =
                            // -500 adds 0.05.
                            var updated = @float + offset.Y / 10000f;
                            field.SetValue(updated);
                            ResetCameraFov();
                            break;
                        }
                    }
                },
                () => { field.SetValue(0f); },
                field.GetValue);
            newOffsetEditor.ShouldBeVisible.SetProvider(GetVisibilityProvider(memberNameChain));
            AddChild(newOffsetEditor);
        }
    }

    /// <summary>
    /// Builds three extra controls from the template: body tilt, camera swivel rotation and bird
    /// rotation.
    /// </summary>
    private void AddDebugControls(BirdDimensionsOffsetControl offsetControlTemplate)
    {
        if (offsetControlTemplate.Duplicate() is BirdDimensionsOffsetControl bodyTiltOffsetControl)
        {
            bodyTiltOffsetControl.Initialize("Tilt", offset =>
                {
                    if (BirdVisuals != null)
                    {
                        // Horizontal drag adjusts the extra tilt; SetPoseToCurrent(true) reapplies
                        // the pose so the change appears.
                        BirdVisuals.TweenableExtraBodyTiltDegrees.Value += offset.X / 10000f;
                        BirdVisuals.SetPoseToCurrent(true);
                        ResetCameraFov();
                    }
                },
                () =>
                {
                    if (BirdVisuals != null)
                    {
                        BirdVisuals.TweenableExtraBodyTiltDegrees.Value = 0;
                        BirdVisuals.SetPoseToCurrent(true);
                        ResetCameraFov();
                    }
                },
                () => BirdVisuals?.TweenableExtraBodyTiltDegrees.Value ?? 0f);
            AddChild(bodyTiltOffsetControl);
        }

        if (offsetControlTemplate.Duplicate() is BirdDimensionsOffsetControl worldRotationOffsetControl)
        {
            worldRotationOffsetControl.Initialize("Camera", offset =>
                {
                    // Rotations scale by 1/1000, so a 500-unit vertical drag turns the swivel 0.5
                    // rad around X; horizontal drag turns it around Y.
                    _cameraSwivel.Get(this).RotateX(offset.Y / 1000f);
                    _cameraSwivel.Get(this).RotateY(offset.X / 1000f);
                },
                () =>
                {
                    // Resetting the swivel also refits the FOV, since the bird's framing changes.
                    _cameraSwivel.Get(this).Rotation = Vector3.Zero;
                    ResetCameraFov();
                },
                () => _cameraSwivel.Get(this).Rotation);
            AddChild(worldRotationOffsetControl);
        }

        if (offsetControlTemplate.Duplicate() is BirdDimensionsOffsetControl birdRotationOffsetControl)
        {
            birdRotationOffsetControl.Initialize("Rotate Bird", offset =>
                {
                    // Null-conditional calls make the drag a no-op while no bird exists.
                    BirdVisuals?.RotateX(offset.Y / 1000f);
                    BirdVisuals?.RotateY(offset.X / 1000f);
                },
                () =>
                {
                    if (BirdVisuals != null)
                    {
                        BirdVisuals.Rotation = Vector3.Zero;
                    }
                },
                () => BirdVisuals?.Rotation);
            AddChild(birdRotationOffsetControl);
        }
    }

    /// <summary>
    /// Builds the lookup once from the root member name and returns a closure that checks the
    /// bird's animation and body direction on each call. An empty chain leaves the lookup empty, so
    /// the control is always hidden.
    /// </summary>
    private Func<bool> GetVisibilityProvider(List<string> memberNameChain)
    {
        var visibilityLookup = new Dictionary<BirdAnimation, Func<BirdPoseType, bool>>();
        if (memberNameChain.IsValidIndex(0))
        {
            var rootMemberName = memberNameChain[0];
            var isSide = rootMemberName is "PerchedSide";
            var isFrontBack = rootMemberName is "PerchedFrontBack";
            var isFlyingSide = rootMemberName is "FlyingSide";
            var isSideways = rootMemberName is "Sideways";
            var isSoaring = rootMemberName is "Soaring";
            // For flying, sideways and soaring, visibility depends only on the root name, not on
            // the pose.
            visibilityLookup[BirdAnimation.Flying] = _ => isFlyingSide;
            visibilityLookup[BirdAnimation.Sideways] = _ => isSideways;
            visibilityLookup[BirdAnimation.Soaring] = _ => isSoaring;
            // For idle poses, Left and Right body directions show the PerchedSide controls, and
            // Towards and Away show the PerchedFrontBack controls. Any other direction hides both.
            visibilityLookup[BirdAnimation.Idle] = pose => pose switch
            {
                BirdPoseType.Left => isSide,
                BirdPoseType.Right => isSide,
                BirdPoseType.Towards => isFrontBack,
                BirdPoseType.Away => isFrontBack,
                _ => false
            };
        }

        return () =>
        {
            // Hidden until the bird exists.
            if (BirdVisuals == null)
            {
                return false;
            }

            // An animation state with no entry yields null and hides the control.
            var visibleAction =
                visibilityLookup.GetValueOrDefault(BirdVisuals?.AnimationState ?? BirdAnimation.Idle);
            if (visibleAction == null)
            {
                return false;
            }

            var visible = visibleAction(BirdVisuals?.Pose.BodyDirection ?? BirdPoseType.Towards);
            return visible;
        };
    }

    /// <summary>
    /// Rates the bird through WorldState.RateBirdsStatic with a fresh SaveFile and empty
    /// dictionary, then scales tan(FOV/2) by the resulting size rating. E.g. FOV 60°: tan 30° ≈
    /// 0.577, rating 2 gives 1.155 and a new FOV ≈ 98.2°, while rating 0.5 gives ≈ 32.2°.
    /// </summary>
    private void ResetCameraFov()
    {
        if (BirdVisuals == null)
        {
            return;
        }

        var size = new Vector2(1f, 1f);
        var birdScreenCenter = WorldState.StaticWorldToScreenPosition(
            BirdVisuals.CenterLocatorGlobalPosition,
            Camera,
            size);
        // Refit happens only when the bird centre projects to a screen position; otherwise the FOV
        // stays as it is.
        if (birdScreenCenter.HasValue)
        {
            var currentFov = Camera.Fov;
            var finalSizeRating = WorldState.RateBirdsStatic(
                    new Rect2(Vector2.Zero, SubViewport.Size),
                    new SaveFile(),
                    Camera,
                    SubViewport.World3D,
                    new Dictionary<BirdInstanceId, int>(),
                    size,
                    [new VirtualBird(BirdVisuals.Species, BirdVisuals)])
                .FirstOrDefault()
                .Description
                .CalculateSizeRating();

            var tanHalfFov = Mathf.Tan(Mathf.DegToRad(currentFov * 0.5f));
            var scaledTanHalfFov = tanHalfFov * finalSizeRating;
            var finalFov = Mathf.RadToDeg(2f * Mathf.Atan(scaledTanHalfFov));

            // Only a FOV strictly between 1° and 179° is applied; a rating of 0, for instance,
            // gives 0° and is logged instead.
            if (finalFov is > 1f and < 179f)
            {
                Camera.Fov = finalFov;
            }
            else
            {
                LocalClient.Error($"Could not assign FOV, calculation obtained: {finalFov}");
            }
        }
    }

    /// <summary>
    /// Returns null when there is no species or its packed scene is invalid, so later calls retry.
    /// On success the instance is cached, parented, passed with the camera to the overlay and set
    /// to the first pose.
    /// </summary>
    private BirdVisuals GetOrCreateBirdVisualsIfPossible()
    {
        if (_underlyingBirdVisuals is not null)
        {
            return _underlyingBirdVisuals;
        }

        if (_birdSpecies is null)
        {
            return null;
        }

        if (!_birdSpecies.BirdVisualsScene.CachedPackedScene.IsValid())
        {
            return null;
        }

        _underlyingBirdVisuals = BirdVisuals.Instantiate(_birdSpecies);
        _spawnPoint.Get(this).AddChild(_underlyingBirdVisuals);

        _overlay.Get(this).Initialize(_underlyingBirdVisuals, Camera);
        PoseFunctions(false).First().Invoke(_underlyingBirdVisuals);
        return _underlyingBirdVisuals;
    }

    public override void _Ready()
    {
        // Without a species the buttons are never wired and no bird is shown.
        if (_birdSpecies is null)
        {
            LocalClient.Error("No bird species on BirdDimensionsEditor");
            return;
        }

        _nextPoseButton.Get(this).Pressed += NextPose;
        _previousPoseButton.Get(this).Pressed += PreviousPose;
        // Creates the bird first so ResetCameraFov has something to measure.
        GetOrCreateBirdVisualsIfPossible();
        ResetCameraFov();
    }

    private void NextPose()
    {
        ChangePose(1);
    }

    private void PreviousPose()
    {
        ChangePose(-1);
    }

    /// <summary>
    /// Wraps both ways: with six poses, index 0 and offset -1 gives -1, reset to 5; index 5 and
    /// offset +1 gives 6 % 6 = 0.
    /// </summary>
    private void ChangePose(int offset)
    {
        if (BirdVisuals == null)
        {
            return;
        }

        _poseIndex += offset;
        var poseFunctions = PoseFunctions(false).ToArray();
        if (_poseIndex < 0)
        {
            _poseIndex = poseFunctions.Length - 1;
        }

        _poseIndex %= poseFunctions.Length;
        poseFunctions[_poseIndex](BirdVisuals);
        // Deferred, so the refit runs later in the frame rather than inside this call, after the
        // new pose has been applied.
        CallDeferred(MethodName.ResetCameraFov);
    }

    /// <summary>
    /// Keeps the swivel's Z and copies X and Y from the bird centre, so the camera tracks the bird
    /// without changing its distance; the overlay is redrawn every tick to match.
    /// </summary>
    public override void _PhysicsProcess(double delta)
    {
        if (BirdVisuals == null)
        {
            return;
        }

        var position = _cameraSwivel.Get(this).GlobalPosition;
        position.X = BirdVisuals.CenterLocatorGlobalPosition.X;
        position.Y = BirdVisuals.CenterLocatorGlobalPosition.Y;
        _cameraSwivel.Get(this).GlobalPosition = position;
        _overlay.Get(this).QueueRedraw();
    }
}
