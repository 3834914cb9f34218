/*
 * Animates a held item and the left hand that holds it by tweening the position and rotation of
 * two wrapped nodes, the left hand and the item attach point. Every use, equip and scope animation
 * is a chain of steps added to one shared sequence, and that sequence only advances in
 * `_PhysicsProcess`. Each of these entry points first clears the sequence, so a new animation cuts
 * off whatever was running. `Setup` supplies the third-person flag and the mouth position used by
 * the scope and eat animations. `HandleEmotes` picks a right-arm animation name from point and
 * wave input and returns it, and `PlayAnimationLocally` plays a given name on the right arm's
 * `AnimationPlayer`.
 */
using System;
using BirdGame.Core;
using BirdGameData.Serialization;
using ExTween;
using ExTween.Tweens;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;

namespace BirdGame.Player;

public partial class PlayerArms : Node3D
{
    /// <summary>
    /// Gives access to game state; here it is read only for input in `HandleEmotes`.
    /// </summary>
    private readonly ParentCore _core = new();
    private readonly CachedNode<Node3D> _heldItemAttachPoint = new("HeldItem");
    private readonly CachedNode<MeshInstance3D> _leftHand = new("LeftHand");
    /// <summary>
    /// Despite its name, this one queue holds the steps for both the left hand and the item attach
    /// point, so clearing it stops both.
    /// </summary>
    private readonly SequenceTween _leftHandTween = new();
    private readonly CachedNode<MeshInstance3D> _rightArm = new("RightArm");
    private readonly CachedNode<AnimationPlayer> _rightArmAnimationPlayer = new("RightArmAnimationPlayer");
    private readonly CachedNode<MeshInstance3D> _rightHand = new("RightHand");
    private readonly CachedNode<Node3D> _scopedCameraLocator = new("ScopedCameraLocator");
    /// <summary>
    /// Both `TweenableBodyPart` fields are replaced in `_Ready` with instances bound to the real
    /// nodes. Their `StartingPose` is the rest pose that every animation returns to.
    /// </summary>
    private TweenableBodyPart _itemAttachPointTweenable = new();
    private TweenableBodyPart _leftHandTweenable = new();
    /// <summary>
    /// Set only by `Setup`. It stays false until `Setup` is called.
    /// </summary>
    private bool _shouldBeThirdPerson;
    /// <summary>
    /// Used as the attach point's target in the eat animation, so it must be in the same space as
    /// that node's `Position`; it is zero until `Setup` runs.
    /// </summary>
    private Vector3 _mouthLocalPosition;
    public Node3D HeldItemModel { get; private set; }

    private Node3D ScopedCameraLocator => _scopedCameraLocator.Get(this);
    private Node3D LeftHand => _leftHand.Get(this);
    private Node3D HeldItemAttachPoint => _heldItemAttachPoint.Get(this);
    private GameCoreState CoreState => _core.State(this);

    public sealed override void _Ready()
    {
        // The hand and attach-point nodes are first looked up here. Animations started before
        // `_Ready` act on the default instances.
        _leftHandTweenable = new TweenableBodyPart(LeftHand);
        _itemAttachPointTweenable = new TweenableBodyPart(HeldItemAttachPoint);
    }

    public sealed override void _PhysicsProcess(double delta)
    {
        // Steps advance by the physics delta only here, so every duration below is in seconds of
        // physics time.
        _leftHandTween.UpdateAndClearIfDone((float)delta);
    }

    public void AnimateUseItem(ItemTypeEnum itemType)
    {
        // Clearing first lets a use interrupt an equip or scope animation partway through. An item
        // whose use animation matches neither branch below is left with an empty queue.
        _leftHandTween.Clear();
        var useAnimation = itemType.ReadOrDefault().UseAnimation;
        // The item's resting spot: the attach point's rest position plus the item's own in-hand
        // offset.
        var startPoint = ItemRestingPosition(itemType);
        if (useAnimation == ItemUseAnimation.RaiseAboveHead)
        {
            // Godot's `Forward` is -Z, so `floatOffset` is (0, -0.15, -0.5).
            var floatOffset = Vector3.Forward / 2 - Vector3.Up * 0.15f;
            var midPoint = _leftHandTweenable.StartingPose.Position + floatOffset;
            var midAndUpPoint = startPoint + floatOffset;
            // A quarter turn about Y and a negative quarter turn about Z.
            var midAndUpRotation = Quaternion.FromEuler(new Vector3(0, MathF.PI / 2, -MathF.PI / 2));
            const float duration = 0.1f;

            // There are four steps, 0.05 + 0.1 + 0.1 + 0.1 = 0.35 s in total. They overshoot the
            // raised pose by 10%, settle on it, drift 10% back toward rest, then return. Every
            // target is computed now, not when its step starts. For example, a hand at (0, 0, 0)
            // with `midPoint` (0, -0.15, -0.5) first heads to (0, -0.165, -0.55).
            _leftHandTween
                .Add(new MultiplexTween()
                    .Add(_leftHandTweenable.Position.TweenTo(
                        _leftHandTweenable.Position.Value.Lerp(midPoint, 1.1f), duration / 2, Ease.QuadFastSlow))
                    .Add(_itemAttachPointTweenable.Position.TweenTo(midAndUpPoint, duration / 2, Ease.QuadFastSlow))
                    .Add(_itemAttachPointTweenable.Rotation.TweenTo(
                        _itemAttachPointTweenable.Rotation.Value.Slerp(midAndUpRotation, 1.1f), duration / 2,
                        Ease.QuadFastSlow))
                )
                .Add(new MultiplexTween()
                    .Add(_leftHandTweenable.Position.TweenTo(midPoint, duration, Ease.QuadFastSlow))
                    .Add(_itemAttachPointTweenable.Rotation.TweenTo(midAndUpRotation, duration, Ease.QuadFastSlow)
                    )
                )
                .Add(new MultiplexTween()
                    .Add(_leftHandTweenable.Position.TweenTo(midPoint.Lerp(startPoint, 0.1f), duration,
                        Ease.QuadFastSlow))
                    .Add(_itemAttachPointTweenable.Rotation.TweenTo(
                        midAndUpRotation.Slerp(_itemAttachPointTweenable.StartingPose.Rotation, 0.1f),
                        duration, Ease.QuadFastSlow))
                )
                .Add(new MultiplexTween()
                    .Add(_leftHandTweenable.Position.TweenTo(_leftHandTweenable.StartingPose.Position, duration,
                        Ease.QuadFastSlow))
                    .Add(_itemAttachPointTweenable.Position.TweenTo(startPoint, duration, Ease.QuadFastSlow))
                    .Add(_itemAttachPointTweenable.Rotation.TweenTo(
                        _itemAttachPointTweenable.StartingPose.Rotation, duration, Ease.QuadFastSlow))
                );

            // Particles and sound fire when the call is made, at the start of the raise, unlike
            // the eat branch, which fires particles through a step in the sequence.
            EmitItemParticles();
            // If no audio player exists under the held model, the use is silent.
            var audioStreamPlayer3D = HeldItemAttachPoint.FindInDescendants<AudioStreamPlayer3D>();
            audioStreamPlayer3D?.Play();
        }

        if (useAnimation == ItemUseAnimation.ExplodeInMouth)
        {
            // `holdPlace` is the offset from hand to item. Putting the hand at `point - holdPlace`
            // makes the item end exactly at `point`.
            var holdPlace = new Vector3(.1f, .15f, -0.05f);
            // `point` = mouth + (0, 0.25, -0.5).
            var point = _mouthLocalPosition + Vector3.Forward / 2 + Vector3.Up / 4;
            // When the authority check fails or the view is third person, the item goes 0.25
            // further forward, to mouth + (0, 0.25, -0.75).
            if (!this.IsMultiplayerAuthoritySafe() || _shouldBeThirdPerson)
                point += Vector3.Forward / 4;

            var handPoint = point - holdPlace;
            const float duration = 0.1f;

            // The item moves to the mouth in 0.1 s, particles fire on arrival, it holds for 0.25
            // s, then returns in 0.1 s. Item rotation is not restored in the last step because the
            // first step already set it to rest.
            _leftHandTween
                .Add(new MultiplexTween()
                    .Add(_leftHandTweenable.Position.TweenTo(handPoint, duration, Ease.QuadFastSlow))
                    .Add(_itemAttachPointTweenable.Position.TweenTo(point, duration, Ease.QuadFastSlow))
                    .Add(_leftHandTweenable.Rotation.TweenTo(Quaternion.FromEuler(new Vector3(0, 0, MathF.PI / 2)),
                        duration, Ease.QuadFastSlow))
                    .Add(_itemAttachPointTweenable.Rotation.TweenTo(
                        _itemAttachPointTweenable.StartingPose.Rotation,
                        duration, Ease.QuadFastSlow))
                )
                .Add(new CallbackTween(EmitItemParticles))
                .Add(new WaitSecondsTween(.25f))
                .Add(new MultiplexTween()
                    .Add(_leftHandTweenable.Position.TweenTo(_leftHandTweenable.StartingPose.Position, duration,
                        Ease.QuadFastSlow))
                    .Add(_itemAttachPointTweenable.Position.TweenTo(startPoint, duration, Ease.QuadFastSlow))
                    .Add(_leftHandTweenable.Rotation.TweenTo(_leftHandTweenable.StartingPose.Rotation, duration,
                        Ease.QuadFastSlow))
                );
        }
    }

    /// <summary>
    /// `Restart` before setting `Emitting` replays the burst even if an earlier one is still
    /// running. If there are no particles, nothing happens.
    /// </summary>
    private void EmitItemParticles()
    {
        var particles = HeldItemAttachPoint.FindInDescendants<GpuParticles3D>();
        if (particles is not null)
        {
            particles.Restart();
            particles.Emitting = true;
        }
    }

    /// <summary>
    /// Called only from `EquipNewItem`, right after the new model is attached.
    /// </summary>
    private void DoEquipItemAnimation(ItemTypeEnum itemType)
    {
        _leftHandTween.Clear();
        var equipAnimation = itemType.ReadOrDefault().EquipAnimation;
        // The hand and item are snapped, without tweening, to (-0.5, -0.25, 0) so the item appears
        // from there.
        var floatPoint = new Vector3(-0.5f, -0.25f, 0);
        var floatRotation = Quaternion.FromEuler(new Vector3(-MathF.PI, 0, 0));
        _leftHandTweenable.Position.Value = floatPoint;
        _leftHandTweenable.Rotation.Value = floatRotation;

        _itemAttachPointTweenable.Position.Value = floatPoint;
        // Keeps the rest X and Y angles but sets the Z angle to π, so the item starts flipped
        // about Z.
        var euler = _itemAttachPointTweenable.StartingPose.Rotation.GetEuler();
        euler.Z = MathF.PI;
        Quaternion itemFloatRotation = Quaternion.FromEuler(euler);
        _itemAttachPointTweenable.Rotation.Value = itemFloatRotation;

        var itemRestingPosition = ItemRestingPosition(itemType);
        const float duration = 0.2f;
        // The first 0.2 s step overshoots rest by 10%. For example, with a hand rest of (0, 0, 0),
        // `floatPoint.Lerp(rest, 1.1)` = (0.05, 0.025, 0).
        _leftHandTween
            .Add(new MultiplexTween()
                .Add(_leftHandTweenable.Position.TweenTo(
                    floatPoint.Lerp(_leftHandTweenable.StartingPose.Position, 1.1f), duration,
                    Ease.QuadSlowFastSlow))
                .Add(_leftHandTweenable.Rotation.TweenTo(
                    floatRotation.Slerp(_leftHandTweenable.StartingPose.Rotation, 1.1f), duration,
                    Ease.QuadSlowFastSlow))
                .Add(_itemAttachPointTweenable.Rotation.TweenTo(itemFloatRotation.Slerp(
                        _itemAttachPointTweenable.StartingPose.Rotation, 1.1f), duration,
                    Ease.QuadSlowFastSlow))
                .Add(_itemAttachPointTweenable.Position.TweenTo(floatPoint.Lerp(itemRestingPosition, 1.1f), duration,
                    Ease.QuadSlowFastSlow)));
        // Adds three sub-sequences that run side by side. The hand bobs up 0.1 and back over 0.1 +
        // 0.2 s. The item rotates through two Euler poses and then back to rest over 0.4 s. The
        // item rises by 1/8 and drops back over 0.4 s.
        if (equipAnimation == ItemEquipAnimation.GiveToPlayerWithLiftAndTrigger)
        {
            _leftHandTween.Add(new MultiplexTween()
                .Add(new SequenceTween()
                    .Add(_leftHandTweenable.Position.TweenTo(
                        _leftHandTweenable.StartingPose.Position + Vector3.Up * 0.1f, duration / 2, Ease.QuadFastSlow))
                    .Add(_leftHandTweenable.Position.TweenTo(_leftHandTweenable.StartingPose.Position, duration,
                        Ease.QuadSlowFast)))
                .Add(new SequenceTween()
                    .Add(_itemAttachPointTweenable.Rotation.TweenTo(
                        Quaternion.FromEuler(new Vector3(0, MathF.PI / 2, MathF.PI)), duration / 2, Ease.Linear))
                    .Add(_itemAttachPointTweenable.Rotation.TweenTo(
                        Quaternion.FromEuler(new Vector3(0, MathF.PI / 2, 0)), duration, Ease.Linear))
                    .Add(_itemAttachPointTweenable.Rotation.TweenTo(_itemAttachPointTweenable.StartingPose.Rotation,
                        duration / 2, Ease.Linear)))
                .Add(new SequenceTween()
                    .Add(_itemAttachPointTweenable.Position.TweenTo(
                        ItemRestingPosition(itemType) + Vector3.Up / 8, duration,
                        Ease.QuadFastSlow))
                    .Add(_itemAttachPointTweenable.Position.TweenTo(
                            ItemRestingPosition(itemType), duration,
                            Ease.QuadSlowFast)
                    )));
        }

        // This final step runs for every equip animation. It lands all four values exactly on
        // rest, undoing the overshoot.
        _leftHandTween.Add(new MultiplexTween()
            .Add(_leftHandTweenable.Position.TweenTo(
                _leftHandTweenable.StartingPose.Position,
                duration,
                Ease.QuadSlowFastSlow))
            .Add(_leftHandTweenable.Rotation.TweenTo(
                _leftHandTweenable.StartingPose.Rotation,
                duration,
                Ease.QuadSlowFastSlow))
            .Add(_itemAttachPointTweenable.Rotation.TweenTo(
                _itemAttachPointTweenable.StartingPose.Rotation,
                duration,
                Ease.QuadSlowFastSlow))
            .Add(_itemAttachPointTweenable.Position.TweenTo(itemRestingPosition,
                duration,
                Ease.QuadSlowFastSlow)));
    }

    /// <summary>
    /// The locator is read every time, but its position is used only in third person. First person
    /// uses the fixed target (0, 0.2, -0.5).
    /// </summary>
    public void AnimateScopeIn()
    {
        var endPosition = ScopedCameraLocator.Position;
        // The hand ends at `endPosition - reverseOffset`. In first person that is (0, 0.2, -0.5) -
        // (0.25, -0.1, -0.1) = (-0.25, 0.3, -0.4).
        var reverseOffset = new Vector3(0.25f, -0.1f, -.1f);
        if (!_shouldBeThirdPerson)
            endPosition = Vector3.Forward * 0.5f + Vector3.Up * .2f;
        var point = endPosition - reverseOffset;
        const float duration = 0.1f;
        _leftHandTween.Clear();
        // The steps run 0.1 + 0.1 + 0.1 s. First they overshoot the targets from the current pose
        // while tilting the item -0.2 rad about X, then settle with a +0.1 rad tilt, then bring
        // the item rotation back to rest.
        _leftHandTween
            .Add(new MultiplexTween()
                .Add(_leftHandTweenable.Position.TweenTo(
                    _leftHandTweenable.Position.OvershootFromCurrent(point, 0.1f),
                    duration, Ease.QuadFastSlow))
                .Add(_leftHandTweenable.Rotation.TweenTo(
                    Quaternion.FromEuler(new Vector3(MathF.PI, 0f, 2 / MathF.PI)), duration, Ease.QuadFastSlow))
                .Add(_itemAttachPointTweenable.Rotation.TweenTo(
                    AddEulerToQuaternion(_itemAttachPointTweenable.StartingPose.Rotation, new Vector3(-.2f, 0, 0)),
                    duration,
                    Ease.Linear))
                .Add(_itemAttachPointTweenable.Position.TweenTo(
                    _itemAttachPointTweenable.Position.OvershootFromCurrent(endPosition, 0.1f), duration,
                    Ease.QuadFastSlow))
            )
            .Add(new MultiplexTween()
                .Add(_leftHandTweenable.Position.TweenTo(point, 0.1f, Ease.QuadSlowFast))
                .Add(_itemAttachPointTweenable.Rotation.TweenTo(
                    AddEulerToQuaternion(_itemAttachPointTweenable.StartingPose.Rotation, new Vector3(0.1f, 0, 0)), 0.1f,
                    Ease.QuadSlowFast))
                .Add(_itemAttachPointTweenable.Position.TweenTo(endPosition, 0.1f, Ease.QuadSlowFast))
            )
            .Add(_itemAttachPointTweenable.Rotation.TweenTo(_itemAttachPointTweenable.StartingPose.Rotation, 0.1f,
                Ease.QuadFastSlow));
    }

    public void AnimateScopeOut()
    {
        _leftHandTween.Clear();
        const float duration = .2f;

        // When the authority check passes, both values jump instantly to halfway between their
        // current value and rest, shifted 0.25 forward, and the tweens start from there.
        if (this.IsMultiplayerAuthoritySafe())
        {
            var forwardBit = Vector3.Forward / 4;
            _leftHandTweenable.Position.Value = _leftHandTweenable.Position.Value
                .Lerp(_leftHandTweenable.StartingPose.Position, 0.5f) + forwardBit;
            _itemAttachPointTweenable.Position.Value = _itemAttachPointTweenable.Position.Value
                .Lerp(_itemAttachPointTweenable.StartingPose.Position, 0.5f) + forwardBit;
        }

        // The first 0.2 s step brings both to 0.03 below rest, restoring item rotation in just 0.1
        // s. The second 0.2 s step lifts them to exact rest.
        _leftHandTween
            .Add(new MultiplexTween()
                .Add(_leftHandTweenable.Position.TweenTo(
                    _leftHandTweenable.StartingPose.Position +
                    new Vector3(0, -0.03f, 0), duration,
                    Ease.QuadFastSlow))
                .Add(_leftHandTweenable.Rotation.TweenTo(_leftHandTweenable.StartingPose.Rotation, duration,
                    Ease.QuadFastSlow))
                .Add(_itemAttachPointTweenable.Position.TweenTo(
                    _itemAttachPointTweenable.StartingPose.Position + new Vector3(0, -0.03f, 0),
                    duration,
                    Ease.QuadFastSlow))
                .Add(_itemAttachPointTweenable.Rotation.TweenTo(
                    _itemAttachPointTweenable.StartingPose.Rotation,
                    duration / 2,
                    Ease.QuadFastSlow))
            )
            .Add(new MultiplexTween()
                .Add(_leftHandTweenable.Position.TweenTo(_leftHandTweenable.StartingPose.Position, duration,
                    Ease.QuadFastSlow))
                .Add(_itemAttachPointTweenable.Position.TweenTo(_itemAttachPointTweenable.StartingPose.Position,
                    duration, Ease.QuadFastSlow))
            );
    }

    /// <summary>
    /// Adds Euler angles component-wise and rebuilds the quaternion. For example, a rest of (0, 0,
    /// 0) plus (-0.2, 0, 0) gives a -0.2 rad rotation about X.
    /// </summary>
    private static Quaternion AddEulerToQuaternion(Quaternion startingPoseRotation, Vector3 euler)
    {
        return Quaternion.FromEuler(startingPoseRotation.GetEuler() + euler);
    }

    /// <summary>
    /// The in-hand offset comes from the item type's data, read through `ReadOrDefault`.
    /// </summary>
    private Vector3 ItemRestingPosition(ItemTypeEnum itemTypeEnum)
    {
        var restingPositionOffset = itemTypeEnum.ReadOrDefault().OffsetInHand.ToVector3();
        return _itemAttachPointTweenable.StartingPose.Position + restingPositionOffset;
    }

    /// <summary>
    /// An item of type `None` hides the attach point, but a model is still instantiated and the
    /// equip animation still runs. Queued frees keep the old model in the tree until the end of the
    /// frame.
    /// </summary>
    public void EquipNewItem(ItemId itemId)
    {
        HeldItemAttachPoint.Visible = itemId.ItemType != ItemTypeEnum.None;
        HeldItemAttachPoint.QueueFreeAllChildren();
        HeldItemModel = itemId.InstantiateModel();
        HeldItemAttachPoint.AddChild(HeldItemModel);
        
        DoEquipItemAnimation(itemId.ItemType);
    }

    /// <summary>
    /// Has to be called before scope or eat animations for the third-person and mouth-position
    /// values to apply.
    /// </summary>
    public void Setup(bool shouldBeThirdPerson, Vector3 mouthLocalPosition)
    {
        _shouldBeThirdPerson = shouldBeThirdPerson;
        _mouthLocalPosition = mouthLocalPosition;
    }

    /// <summary>
    /// Branches are checked in order and only the first match counts. A point press starts
    /// pointing, holding it while `point_up` plays gives `point_idle`, and release ends pointing.
    /// The wave branch is reached only while some animation is playing, because a stopped player
    /// takes the `idle` branch first. With no match, the animation is null and the flag passes
    /// through unchanged.
    /// </summary>
    public (bool startingPointMode, string animation) HandleEmotes(bool startingPointMode)
    {
        var returnStartingPointMode = startingPointMode;
        string animationPath = null;
        if (CoreState.Input.NormalWorld.IsActionJustPressed(StringNameCache.EmotePoint))
        {
            returnStartingPointMode = true;
            animationPath = "point_up";
        }
        else if (CoreState.Input.NormalWorld.IsActionPressed(StringNameCache.EmotePoint) &&
                 _rightArmAnimationPlayer.Get(this).CurrentAnimation == "point_up")
        {
            animationPath = "point_idle";
        }
        else if (CoreState.Input.NormalWorld.IsActionJustReleased(StringNameCache.EmotePoint))
        {
            returnStartingPointMode = false;
            animationPath = "point_down";
        }
        else if (!startingPointMode && !_rightArmAnimationPlayer.Get(this).IsPlaying())
        {
            animationPath = "idle";
        }
        else if (!startingPointMode && CoreState.Input.NormalWorld.IsActionJustPressed(StringNameCache.EmoteWave))
        {
            animationPath = "wave";
        }

        return (returnStartingPointMode, animationPath);
    }

    public void PlayAnimationLocally(string animationName)
    {
        // Plays the named animation on the right arm's player, which is the same player
        // `HandleEmotes` checks.
        _rightArmAnimationPlayer.Get(this).Play(animationName);
    }
}
