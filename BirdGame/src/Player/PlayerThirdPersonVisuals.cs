/*
 * Third-person body visuals for a networked player. They raise or lower the face and arms together
 * from a crouch or a synced height, show the held guidebook model on other peers, and spawn
 * randomly turned poop decals on the body with a local sound. Height and guidebook changes go out
 * through authority RPCs, while decal spawns use an any-peer RPC that also runs on the caller. The
 * guidebook model starts hidden in _Ready2, which the base _Ready calls after arm setup.
 */
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using BirdGame.Core;

namespace BirdGame.Player;

public partial class PlayerThirdPersonVisuals : PlayerVisuals
{
	protected PlayerFace Face => _face.Get(this);
    
    private readonly CachedNode<PlayerArms> _arms = new ("FacePivot/NOANIM-HeightAdjuster/Arms");

    private readonly CachedNode<Node3D> _armsHeightAdjuster =
	    new("FacePivot/NOANIM-HeightAdjuster");
    private Node3D ArmsHeightAdjuster => _armsHeightAdjuster.Get(this);
    
    private readonly CachedPackedScene<BirdPoopDecalAnimation> _birdPoopDecal = new ("res://Scenes/PlayerArt/BirdPoop.tscn");
    private readonly CachedNode<Node3D> _crouchScaler = new("CrouchScaler");
    private readonly CachedNode<Node3D> _decalRoot = new("CrouchScaler/Body/BodyDecalRoot");

    private readonly CachedNode<PlayerFace> _face = new("FacePivot/Face");
    
    private readonly CachedNode<Node3D> _guidebook3DModel = new("FacePivot/NOANIM-HeightAdjuster/Arms/BookModel");
    private Node3D Guidebook3DModel => _guidebook3DModel.Get(this);
    private readonly CachedNode<AudioStreamPlayer3D> _poopSound = new ("PoopSound");
    
    private float _faceHeightOffset;
    
    public override PlayerArms Arms => _arms.Get(this);
    public Node3D CrouchScaler => _crouchScaler.Get(this);

    protected override bool IsThirdPerson() => true;

    protected override Vector3 GetMouthPosition() => Face.Mouth.Position;

    public override void _Ready2()
    {
	    Guidebook3DModel.Visible = false;
    }

    public void SetMouthOpenAmount(float amount) =>
	    Face.Mouth.SetMouthOpenAmount(amount);


    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
    private void RpcSetRemoteFaceHeight(float percent)
    {
	    var openHeight = 0.25f;
	    var crouchHeight = -0.50f;

	    // Maps percent linearly from the crouch height to the open height. Percent 0 gives -0.5,
	    // and percent 0.5 gives -0.5 + 0.75 * 0.5 = -0.125.
	    _faceHeightOffset = crouchHeight + (openHeight - crouchHeight) * percent;
    }

    public void HandleFaceOffset(MovementState actualMovementState)
    {
	    var faceTargetHeight = _faceHeightOffset;

	    // Crouching overrides the synced offset. The face and the arms height adjuster get the
	    // same Y, so the arms move with the face.
	    if (actualMovementState.IsCrouched)
	    {
		    faceTargetHeight = -0.5f;
	    }
	    
	    Face.Position = Face.Position with { Y = faceTargetHeight };
	    ArmsHeightAdjuster.Position = ArmsHeightAdjuster.Position with { Y = faceTargetHeight };
    }


    /// <summary>
    /// The target RPC has CallLocal false, so this call does not change the caller's own model.
    /// </summary>
    public void ShowGuidebook3D(bool shouldBeVisible) => 
	    Rpc(MethodName.ShowGuidebook3DLocal, shouldBeVisible);

    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
    private void ShowGuidebook3DLocal(bool shouldBeVisible)
    {
	    Guidebook3DModel.Visible = shouldBeVisible;
    }

    float GetFaceVerticalOffset() => Face.GlobalPosition.Y - GlobalPosition.Y;

    public void SpawnPoopDecal()
    {
	    // When the lobby setting is off, no sound plays and nothing is sent.
	    if (!State.LobbySettings.EnableBirdPoop)
	    {
		    return;
	    }

	    var angleSign = BirdGame.Core.Global.DirtyRandom.NextSign();
	    var angle = BirdGame.Core.Global.DirtyRandom.NextRadian() / 4;

	    const float angleOffset = 0.5f;

	    // The sign picks a side, and the magnitude is 0.5 plus a quarter of NextRadian's value.
	    var finalAngle = angleSign * (angle + angleOffset);

	    var yPosition = 1 + BirdGame.Core.Global.DirtyRandom.NextFloat() / 4;

	    // Stopping first makes a new poop restart the sound from 0. The sound plays only on this
	    // peer, at a pitch between 0.9 and 1.1.
	    _poopSound.Get(this).Stop();
	    _poopSound.Get(this).PitchScale = BirdGame.Core.Global.DirtyRandom.NextFloat(0.9f, 1.1f);
	    _poopSound.Get(this).Play(0f);
	    
	    // The random height and angle are drawn once here and sent as arguments, so every peer
	    // places the decal the same way.
	    Rpc(MethodName.RpcSpawnPoopDecal, yPosition, finalAngle);
    }


    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void RpcSpawnPoopDecal(float yPosition, float angle)
    {
	    var decal = _birdPoopDecal.LoadAndInstantiate();
	    decal.StartingHeight = yPosition;
	    // The add-child call and both property sets are deferred and run in the order they were
	    // queued. As a result, position and rotation land after the decal is under the decal root.
	    _decalRoot.Get(this).CallDeferred(Node.MethodName.AddChild, decal);
	    
	    decal.SetDeferred(
		    Node3D.PropertyName.Position, new Vector3(
			    0, 
		    yPosition, 
			    0));
	    decal.SetDeferred(
		    Node3D.PropertyName.Rotation, 
		    new Vector3(
			    0, 
			    angle , 
			    0));
    }

    public void SetFaceHeightPercent(float percent)
    {
	    // The target RPC runs locally too (CallLocal), so the caller's own offset updates as well.
	    Rpc(MethodName.RpcSetRemoteFaceHeight, percent);
    }
}
