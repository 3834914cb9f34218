/*
 * Draws a bird as a body sprite and a head sprite under a shared scale root, keeping their frames,
 * depth, mirroring and small motions in step with the bird's heading and the camera. Callers pick
 * a mode with the Animate methods and feed heading through SetDirection and SetHeadDirection,
 * which only mark the pose dirty. Each rendered frame, _Process advances the flap timer and marks
 * the pose dirty. Each physics tick, _PhysicsProcess steps the current tween and recomputes the
 * pose from the camera, and SetPose then applies frames, depth and tweened tilt, scale and offset.
 * The locator properties read the last applied pose to give world points for head, feet and
 * center.
 */
using Godot;
using WelteVik;
using System;
using System.Linq;
using BirdGame.Core;
using ExTween;
using WelteVik.Generated;
using BirdGameData.Core;
using BirdGameData.Serialization;
using Ease = ExTween.Ease;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;
using Vector3 = Godot.Vector3;

namespace BirdGame.Birds;

public partial class BirdVisuals : Node3D
{
    public BirdAnimation AnimationState { get; private set; }

    /// <summary>
    /// Nearest Bird ancestor, or null when there is none; in that case flying checks read false and
    /// the front idle bob uses its default speed.
    /// </summary>
    public Bird? Bird => _bird.GetOrNull(this);
    WorldState State => _worldOwner.State(this);
    Sprite3D BodySprite => _bodySprite.Get(this);
    public Sprite3D HeadSprite => _headSprite.Get(this);
    Node3D ScaleRoot => _scaleRoot.Get(this);

    /// <summary>
    /// Read into ScaleRoot's Y scale on every pose update, so it squashes head and body together,
    /// unlike the flap multiplier, which touches only the body.
    /// </summary>
    public TweenableFloat WholeBirdVerticalScale { get; } = new TweenableFloat(1);
    /// <summary>
    /// Last pose applied by SetPose; it stays at its default until a physics tick finds a camera,
    /// and the locator properties read it.
    /// </summary>
    public BirdPose Pose { get; private set; }

    public Vector3 HeadLocatorGlobalPosition
    {
        get
        {
            // The head sprite's local position with depth dropped, plus the species offset for
            // this body direction and animation, is mapped through ScaleRoot so that its tilt,
            // scale and left mirroring apply.
            Vector2 offset = Species.ReadOrDefault().Dimensions.GetOffset(BirdEnd.Head, Pose.BodyDirection, AnimationState);
            return ScaleRoot.ToGlobal((HeadSprite.Position with { Z = 0 }) + new Vector3(offset.X, offset.Y, 0));
        }
    }

    public Vector3 HeadSpriteGlobalPosition => HeadSprite.GlobalPosition;

    public Vector3 CenterLocatorGlobalPosition
    {
        get
        {
            Vector2 offset = Species.ReadOrDefault().Dimensions.GetOffset(BirdEnd.Center, Pose.BodyDirection, AnimationState);
            // The midpoint is taken in world space and brought back into ScaleRoot's frame. The
            // species center offset is then added along the bird's tilted, mirrored axes before
            // returning to world space.
            Vector3 centerWorld = (HeadLocatorGlobalPosition + FeetLocatorGlobalPosition) * 0.5f;

            return ScaleRoot.ToGlobal(ScaleRoot.ToLocal(centerWorld) + new Vector3(offset.X, offset.Y, 0));
        }
    }

    public TweenableFloat TweenableExtraBodyTiltDegrees { get; } = new();
    public TweenableVector2 TweenableForwardUpBodyOffset { get; } = new();

    public bool ShouldFaceMovementDirection { get; set; }

    public Vector3 FeetLocatorGlobalPosition
    {
        get
        {
            Vector2 offset = Species.ReadOrDefault().Dimensions.GetOffset(BirdEnd.Feet, Pose.BodyDirection, AnimationState);
            // For Left, ScaleRoot already has X scale -1, so this negation cancels that mirror and
            // the feet offset lands on the same world side as it does for Right.
            if (Pose.BodyDirection == BirdPoseType.Left)
            {
                offset.X = -offset.X;
            }

            return ScaleRoot.ToGlobal(new Vector3(offset.X, offset.Y, 0));
        }
    }

    public BirdSpeciesEnum Species { get; private set; }
    BirdDirection _currentDirection;
    public BirdDirection CurrentDirection => _currentDirection;
    /// <summary>
    /// Captured once in _Ready from the scene, so flap scaling and pose placement always start from
    /// the authored values instead of accumulating.
    /// </summary>
    float _bodySpriteStartingVerticalScale;
    Vector3 _bodyStartingPosition;

    // We "animate" the body by adjusting its scale ever so slightly. This value comes from a sine wave, thus the multiplier.
    float _bodyVerticalScaleMultiplier = 1;
    /// <summary>
    /// Base body position chosen by the pose; the tweened forward/up offset is added on top each
    /// update, so the tween never moves the base itself.
    /// </summary>
    Vector3 _desiredBodyPosition;
    /// <summary>
    /// Flap phase measured in cycles. _Process advances it by the species flap speed, and
    /// GetFlappingFrame wraps it back below 1, toggling the down flap on each wrap.
    /// </summary>
    float _flappingTimer;
    /// <summary>
    /// While set, head direction copies body direction and pose calculation keeps a left/right
    /// facing; only AnimateIdle turns it on.
    /// </summary>
    bool _forceFullLeftAndRight;
    Vector3 _headStartingPosition;
    bool _isFlapping;
    bool _isShowingDownFlap;
    /// <summary>
    /// SetPoseToCurrent does nothing while this is false unless forced; _Process sets it every
    /// frame.
    /// </summary>
    bool _poseIsDirty;
    Vector3 _previousGlobalPosition;
    readonly CachedAncestor<Bird> _bird = new();
    readonly CachedAncestor<BillboardTransform> _billboardTransform = new();
    readonly CachedNode<Sprite3D> _bodySprite = new("ScaleRoot/Body");
    readonly CachedNode<Sprite3D> _headSprite = new("ScaleRoot/Head");
    readonly CachedNode<Node3D> _scaleRoot = new("ScaleRoot");
    readonly ParentWorldOwner _worldOwner = new();
    readonly CachedResource<ShaderMaterial> _shinyBirdMaterial = new("res://Art/Materials/ShinyMaterial.tres");
    /// <summary>
    /// The head draws over the body (2 over 1) when in front and at the body's priority when
    /// behind; this only takes effect while a ShaderMaterial override is set, as SetShiny does.
    /// </summary>
    const int HeadBackgroundRenderPriority = 1;
    const int HeadForegroundRenderPriority = 2;
    const int BodyRenderPriority = 1;

    /// <summary>
    /// Stepped every physics tick; each Animate call replaces it with an empty sequence, so any
    /// running tween is dropped.
    /// </summary>
    public SequenceTween CurrentTween { get; private set; } = new();

    public override void _Ready()
    {
        // Head depth is forced to 0.1 so it sits in front of the body; PutHeadBehindBody flips it
        // to -0.1.
        _headStartingPosition = HeadSprite.Position with { Z = 0.1f };
        _bodyStartingPosition = BodySprite.Position;
        _bodySpriteStartingVerticalScale = BodySprite.Scale.Y;
        // With physics interpolation off, the sprites show exactly the transforms set during the
        // physics tick.
        PhysicsInterpolationMode = PhysicsInterpolationModeEnum.Off;
    }

    float GetHorizontalScale() => Scale.X;

    /// <summary>
    /// Does nothing when there is no BillboardTransform ancestor.
    /// </summary>
    void SetBillboardMode(BirdBillboardMode billboardMode) => _billboardTransform.GetOrNull(this)?.SetMode(billboardMode);

    void SetHorizontalScale(float value) => Scale = Scale with { X = value };

    public void AnimateSoar()
    {
        _isFlapping = false;
        ResetAnimationVariables();
        AnimationState = BirdAnimation.Soar;
        SetBillboardMode(BirdBillboardMode.FlatDownWithMovementDirection);
    }

    public void AnimateIdle(bool isLeftAndRightOnly = false)
    {
        _isFlapping = false;
        ResetAnimationVariables();
        AnimationState = BirdAnimation.Idle;
        SetBillboardMode(BirdBillboardMode.LookAtCamera);
        // Assigned after ResetAnimationVariables, which clears this flag, so the requested value
        // survives the reset.
        _forceFullLeftAndRight = isLeftAndRightOnly;
    }

    public void AnimateFly()
    {
        // Restarts the flap cycle at zero; _isShowingDownFlap is not reset, so flapping resumes in
        // whichever half it last showed.
        _flappingTimer = 0;
        _isFlapping = true;
        ResetAnimationVariables();
        AnimationState = BirdAnimation.Fly;
        SetBillboardMode(BirdBillboardMode.LookAtCamera);
    }

    public void AnimateSideways()
    {
        _isFlapping = false;
        ResetAnimationVariables();
        AnimationState = BirdAnimation.Sideways;
        SetBillboardMode(BirdBillboardMode.LookAtCameraUpright);
    }

    void ResetAnimationVariables()
    {
        // A fresh sequence rather than a rewind, so a tween handed to SetTween earlier simply
        // stops being stepped.
        CurrentTween = new SequenceTween();
        TweenableExtraBodyTiltDegrees.Value = 0;
        _forceFullLeftAndRight = false;
        _poseIsDirty = true;
    }

    /// <summary>
    ///     If you're using an idle or sideways animation, you can set a tween to control the body frame without setting
    ///     anything in code.
    /// </summary>
    public void SetTween(SequenceTween tween)
    {
        // Passing the tween that is already current is ignored so it isn't restarted; any other
        // tween is rewound before it plays.
        if (tween == CurrentTween)
        {
            return;
        }

        tween.Reset();
        CurrentTween = tween;
    }

    public override void _Process(double delta)
    {
        BirdSpecies species = Species.ReadOrDefault();
        _flappingTimer += (float)delta * species.FlapAnimationSpeed;
        // Marking dirty every rendered frame makes the next physics tick recompute the pose
        // against a moved camera even when nothing else changed.
        _poseIsDirty = true;
    }

    void ApplyPoseAndAddTweenableModifiers()
    {
        // 10/300 is about 0.0333, so the body stretches at most about 3.3% taller.
        const float flapVerticalScale = 10f / 300;
        if (_isFlapping)
        {
            if (_isShowingDownFlap)
            {
                // In the down flap, timer 0 gives 1 + |cos 0|·0.0333 ≈ 1.033, timer 0.5 gives
                // cos(π/2) = 0 and so 1, and timer 1 returns to ≈ 1.033; the up flap holds the
                // full stretch.
                _bodyVerticalScaleMultiplier = 1 + (Math.Abs(MathF.Cos((_flappingTimer / 2) * MathF.PI * 2) * flapVerticalScale));
            }
            else
            {
                _bodyVerticalScaleMultiplier = 1 + flapVerticalScale;
            }
        }
        else
        {
            _bodyVerticalScaleMultiplier = 1;
        }

        // Apply scale
        BodySprite.Scale = BodySprite.Scale with { Y = _bodySpriteStartingVerticalScale * _bodyVerticalScaleMultiplier };
        ScaleRoot.Scale = ScaleRoot.Scale with { Y = WholeBirdVerticalScale };

        // The tweened extra tilt takes the sign of the pose's own tilt, so a positive tween value
        // increases the tilt's size whichever way the bird leans.
        int reverser = Math.Sign(Pose.BodyTiltDegrees);
        if (reverser == 0)
        {
            reverser = 1; //I think there's a flip flap because of the tiny timing issue when we transition directions, so this is just an easy workaround. 
            if (Pose.BodyDirection == BirdPoseType.Right)
            {
                reverser = -1;
            }
        }

        // Rotation is set from the pose plus the tween each time instead of being added, so tilt
        // never builds up across ticks.
        ScaleRoot.RotationDegrees = new Vector3(0, 0, Pose.BodyTiltDegrees + (TweenableExtraBodyTiltDegrees * reverser));

        Vector3 offsetThisFrame = default;
        Vector2 additionalOffset = TweenableForwardUpBodyOffset.Value;
        // Right and Left use both axes, and Left's X is mirrored by ScaleRoot. Backwards poses use
        // only the vertical part, and other poses such as Sideways ignore the offset.
        if (Pose.BodyDirection is BirdPoseType.Right or BirdPoseType.Left)
        {
            offsetThisFrame = new Vector3(additionalOffset.X, additionalOffset.Y, 0);
        }
        else if (Pose.BodyDirection is BirdPoseType.BackwardsLookingDown or BirdPoseType.BackwardsLookingUp)
        {
            offsetThisFrame = new Vector3(0, additionalOffset.Y, 0);
        }
        
        BodySprite.Position = _desiredBodyPosition + offsetThisFrame;
    }

    public override void _PhysicsProcess(double delta)
    {
        // The tween is stepped first so the pose applied next includes this tick's tweened values.
        CurrentTween.Update((float)delta);
        SetPoseToCurrent();
    }
    
    public BirdPose? CalculateExactCurrentPose()
    {
        // Soaring (These never have a direction)
        if (AnimationState == BirdAnimation.Soar)
        {
            // Soaring returns a fixed pose, ignoring both the camera and the stored direction.
            return new BirdPose(BirdPoseType.Sideways, BirdPoseType.Sideways);
        }

        // With no viewport or active Camera3D this returns null, and SetPoseToCurrent then keeps
        // the previous pose.
        Camera3D? camera = GetViewport()?.GetCamera3D();
        if (camera != null)
        {
            BirdPose result = _currentDirection.CalculatePose(camera, GlobalPosition, CalculateSpecialPoseState(), 0, ShouldFaceMovementDirection);

            // Force a full left and right pose if we've been set to.
            if (_forceFullLeftAndRight)
            {
                result = result with { HeadDirection = result.BodyDirection };
            }

            return result;
        }

        return null;
    }

    SpecialPoseState CalculateSpecialPoseState()
    {
        // Flying or forced left/right is checked before the Sideways animation, so it wins when
        // both hold.
        if (IsParentBirdFlying() || _forceFullLeftAndRight)
        {
            return SpecialPoseState.ForceLeftRightDoNotLookAtCamera;
        }

        if (AnimationState == BirdAnimation.Sideways)
        {
            return SpecialPoseState.ForceSideways;
        }

        return SpecialPoseState.None;
    }

    public void SetDirection(BirdDirection birdDirection)
    {
        _currentDirection = birdDirection;
        _poseIsDirty = true;
    }

    public void SetHeadDirection(float relativeHeadDirection, float headTilt)
    {
        // Only the head fields are replaced; the body heading is kept.
        _currentDirection = _currentDirection with { HeadRelativeDirection = relativeHeadDirection, HeadTiltDegrees = headTilt};
        _poseIsDirty = true;
    }

    void SetPose(BirdPose newPose)
    {
        // Left is drawn by mirroring the whole root, so the body and head sheets need frames for
        // only one side.
        ScaleRoot.Scale = ScaleRoot.Scale with { X = newPose.BodyDirection == BirdPoseType.Left ? -1 : 1 };
        // Swapping the head behind the body happens only with the debug setting on and never while
        // flying.
        bool isHeadLayeringEnabled = State.Debug.HeadLayeringEnabled && AnimationState != BirdAnimation.Fly;

        // Position the head sprite and set the appropriate renderpriority
        PutHeadAtNormalDepth();

        if (newPose.BodyDirection == BirdPoseType.BackwardsLookingUp)
        {
            HeadSprite.Position = _headStartingPosition with { X = 0 };
        }
        else if (newPose.BodyDirection == BirdPoseType.BackwardsLookingDown)
        {
            HeadSprite.Position = _headStartingPosition with { X = 0 };
            if (isHeadLayeringEnabled)
            {
                PutHeadBehindBody();
            }
        }
        else
        {
            HeadSprite.Position = _headStartingPosition;
        }

        if (newPose.HeadDirection == BirdPoseType.BackwardsLookingDown)
        {
            if (isHeadLayeringEnabled)
            {
                PutHeadBehindBody();
            }
        }

        if (newPose.BodyDirection == BirdPoseType.Sideways)
        {
            // The body moves to the root origin and the head keeps its starting offset from the
            // body, centered on X. Depth becomes 0.1 minus the body's starting Z, replacing any
            // behind-body depth set above.
            HeadSprite.Position = _headStartingPosition with { X = 0 } - _bodyStartingPosition;
            _desiredBodyPosition = Vector3.Zero;
        }
        else
        {
            _desiredBodyPosition = _bodyStartingPosition;
        }


        if (AnimationState != BirdAnimation.Fly)
        {
            // Set body frame
            int bodyFrame = GetBodyFrame(newPose.BodyDirection);
            // When this species' sheet lacks the frame, the BackwardsLookingUp body frame (3) is
            // used instead.
            if (BodySprite.IsValidFrameIndex(bodyFrame))
            {
                BodySprite.Frame = bodyFrame;
            }
            else
            {
                BodySprite.Frame = GetBodyFrame(BirdPoseType.BackwardsLookingUp);
            }
        }
        else
        {
            // Flying ignores direction for the body, alternating frames 1 and 2, and returns the
            // head to its starting spot at front depth.
            BodySprite.Frame = GetFlappingFrame();
            HeadSprite.Position = _headStartingPosition;
        }

        // Set head frame
        int headFrame = GetHeadFrame(newPose.HeadDirection);
        // The head falls back the same way, to the BackwardsLookingUp frame (1).
        if (HeadSprite.IsValidFrameIndex(headFrame))
        {
            HeadSprite.Frame = headFrame;
        }
        else
        {
            HeadSprite.Frame = GetHeadFrame(BirdPoseType.BackwardsLookingUp);
        }

        HeadSprite.FlipH = ShouldFlipHeadHorizontally(newPose);

        SetHeadAngle(newPose.HeadAngleDegrees);
        // The pose is stored before the modifiers run because the tilt sign and the offset axes
        // read it.
        Pose = newPose;
        ApplyPoseAndAddTweenableModifiers();
    }

    int GetFlappingFrame()
    {
        // A long frame can overshoot by more than one cycle; % keeps only the fraction and toggles
        // once, so 1.25 becomes 0.25 with one toggle.
        if (_flappingTimer > 1)
        {
            _flappingTimer %= 1;
            _isShowingDownFlap = !_isShowingDownFlap;
        }

        return _isShowingDownFlap ? 2 : 1;
    }

    void PutHeadBehindBody()
    {
        // Negating the starting depth puts the head behind the body; it is also dropped to the
        // body's render priority.
        HeadSprite.Position = HeadSprite.Position with {Z = -_headStartingPosition.Z};
        if (HeadSprite.MaterialOverride is ShaderMaterial shaderMaterial)
        {
            shaderMaterial.RenderPriority = HeadBackgroundRenderPriority;
        }
    }

    void PutHeadAtNormalDepth()
    {
        HeadSprite.Position = HeadSprite.Position with {Z = _headStartingPosition.Z};
        if (HeadSprite.MaterialOverride is ShaderMaterial shaderMaterial)
        {
            shaderMaterial.RenderPriority = HeadForegroundRenderPriority;
        }
    }

    bool IsParentBirdFlying()
    {
        return Bird is { IsFlying: true };
    }

    /// <summary>
    /// Flips when the body faces Right and the head Left, when the body faces Left and the head
    /// Right, or when the body is in a backwards or Sideways pose and the head faces Left; every
    /// other pair stays unflipped.
    /// </summary>
    static bool ShouldFlipHeadHorizontally(BirdPose pose)
    {
        // Yeah I don't know
        bool isRightLeft = pose.BodyDirection is BirdPoseType.BackwardsLookingUp or BirdPoseType.BackwardsLookingDown or BirdPoseType.Sideways;
        bool isBackwardsLookingUp = pose.BodyDirection == BirdPoseType.Right;
        bool isBackwardsLookingToSide = pose.BodyDirection == BirdPoseType.Left;
        if ((isBackwardsLookingUp && pose.HeadDirection == BirdPoseType.Left) ||
            (isBackwardsLookingToSide && pose.HeadDirection == BirdPoseType.Right) ||
            (isRightLeft && pose.HeadDirection == BirdPoseType.Left))
        {
            return true;
        }

        return false;
    }

    int GetHeadFrame(BirdPoseType headDirection)
    {
        // Right falls to frame 0 like Left; the facing side comes from FlipH and the root mirror.
        return headDirection switch
        {
            BirdPoseType.Left => 0,
            BirdPoseType.BackwardsLookingUp => 1,
            BirdPoseType.BackwardsLookingDown => 2,
            BirdPoseType.Sideways => 3,
            _ => 0,
        };
    }

    int GetBodyFrame(BirdPoseType bodyPose)
    {
        // Left falls to frame 0 like Right, and the ScaleRoot mirror turns it to face left.
        return bodyPose switch
        {
            BirdPoseType.BackwardsLookingUp => 3,
            BirdPoseType.Right => 0,
            BirdPoseType.BackwardsLookingDown => 4,
            BirdPoseType.Sideways => 5,
            _ => 0,
        };
    }

    static int GetPoseTypeDirection(BirdPoseType birdPoseType)
    {
        return birdPoseType switch
        {
            BirdPoseType.Right => 1,
            BirdPoseType.Left => -1,
            _ => 0,
        };
    }

    void SetHeadAngle(float angle)
    {
        HeadSprite.RotationDegrees = HeadSprite.RotationDegrees with { Z = angle };
    }

    float GetHeadAngle()
    {
        return HeadSprite.RotationDegrees.Z;
    }

    public void SetPoseToCurrent(bool shouldForce = false)
    {
        // shouldForce lets callers apply the pose immediately, outside the normal dirty cycle.
        if (!shouldForce && !_poseIsDirty)
        {
            return;
        }

        // The flag is cleared before calculating, so a null pose leaves the old one in place until
        // something marks it dirty again.
        _poseIsDirty = false;
        BirdPose? newPose = CalculateExactCurrentPose();
        if (newPose != null)
        {
            SetPose(newPose.Value);
        }
    }

    public float GetInWorldSize()
    {
        // Measured between the world-space locators, so the result changes with pose, mirroring,
        // tilt and every ancestor scale.
        Vector3 headLocatorGlobalPosition = HeadLocatorGlobalPosition;
        Vector3 feetLocatorGlobalPosition = FeetLocatorGlobalPosition;
        float inWorldDistance = (feetLocatorGlobalPosition - headLocatorGlobalPosition).Length();
        return inWorldDistance;
    }

    public void SetShiny(bool isShiny)
    {
        if (isShiny)
        {
            SetShinyMaterial(BodySprite, BodyRenderPriority);
            SetShinyMaterial(HeadSprite, HeadForegroundRenderPriority);
        }
        else
        {
            ClearMaterial(BodySprite);
            ClearMaterial(HeadSprite);
        }
    }

    void SetShinyMaterial(Sprite3D sprite, int renderPriority)
    {
        // Each sprite gets its own copy because the shader reads that sprite's texture from a
        // parameter set on the material.
        ShaderMaterial material = _shinyBirdMaterial.GetOrLoadDuplicate();
        material.SetShaderParameter("sprite_texture", sprite.Texture);
        sprite.MaterialOverride = material;
        material.RenderPriority = renderPriority;
    }

    void ClearMaterial(Sprite3D sprite)
    {
        sprite.MaterialOverride = null;
    }

    public static BirdVisuals Instantiate(BirdSpecies config)
    {
        // Throws when the species has no valid scene, and again if the scene's root isn't a
        // BirdVisuals. Species is set before returning so later offset lookups use this species.
        if (!config.BirdVisualsScene.CachedPackedScene.IsValid())
        {
            throw new Exception("Missing BirdVisuals scene in resource " + config.InstanceInfo.Name);
        }

        BirdVisuals? birdVisuals = config.BirdVisualsScene.LoadAndInstantiateAs<BirdVisuals>();
        if (birdVisuals == null)
        {
            throw new Exception("BirdVisuals scene did not have a BirdVisuals script on it!");
        }

        birdVisuals.Species = config.UidAsEnum();
        return birdVisuals;
    }

    public SequenceTween GenerateIdleAnimation(BirdIdleAnimationType animationType, float totalDuration)
    {
        SequenceTween sequence = new SequenceTween();
        switch (animationType)
        {
            case BirdIdleAnimationType.LeftAndRight:
            {
                // Left/right idling only waits out the duration and moves nothing.
                sequence.Add(new WaitSecondsTween(totalDuration));
                break;
            }
            case BirdIdleAnimationType.Front:
            {
                const float bobDepth = 0.1f;
                // The bob period in seconds is twice the ground move speed, or 2 with no parent
                // bird. Whole cycles are added until they reach totalDuration, so the length
                // rounds up: 3 s at speed 1 gives cycles at 0 and 2, for 4 s in all.
                float slowDownTime = (Bird?.Resource.StatGroundMoveSpeed ?? 1) * 2;
                for (float i = 0; i < totalDuration; i += slowDownTime)
                {
                    const float speedMultiplier = 1;
                    // Each cycle dips the body offset to (-0.1, -0.1) over half a period, easing
                    // in, then returns it to zero, easing out; pose updates decide which axes of
                    // it show.
                    sequence.Add(TweenableForwardUpBodyOffset.TweenTo(new Vector2(-1, -1) * bobDepth, (slowDownTime / 2) * speedMultiplier, Ease.SineSlowFast)).Add(TweenableForwardUpBodyOffset.TweenTo(Vector2.Zero, (slowDownTime / 2) * speedMultiplier, Ease.SineFastSlow));
                }

                break;
            }
        }

        return sequence;
    }
}
