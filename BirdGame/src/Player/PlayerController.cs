/*
 * Runs one networked bird player as a Godot CharacterBody3D. The node name is the peer id, and
 * _EnterTree makes that peer the multiplayer authority. Every peer runs the shared per-frame work:
 * visibility, crouch tweens, collider swaps, hat placement, mouth movement and footsteps. Only the
 * authority reads input, moves the body, drives camera, FOV and scope, and broadcasts its state
 * through RPCs (movement state, held item, scope, emotes, cosmetics, name, SteamId and star
 * count). SetupAsLocalPlayer wires the world and save-file events for the owning peer and queues
 * their unsubscribes in _onDestroy, which _ExitTree runs. The host replays the stored values to
 * late joiners through HostCatchUpIncomingPlayer.
 */
namespace BirdGame.Player;

using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using BirdGame.Birds;
using BirdGame.Cosmetic;
using BirdGame.Core;
using BirdGame.Items;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using ExTween;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;
using StringName = Godot.StringName;

public partial class PlayerController : CharacterBody3D
{
	/// <summary>
	/// Speed is the base horizontal speed that HandleInput scales; crouched plus sprinting gives 5
	/// × 0.5 × 1.5 = 3.75. JumpVelocity is written straight into Velocity.Y when a jump starts on
	/// the floor.
	/// </summary>
	private const float Speed = 5f;
	private const float JumpVelocity = 6f;

	/// <summary>
	/// Stays "???" until RpcAnnounceUsername arrives. It is used in the disconnect message and sent
	/// to late joiners.
	/// </summary>
	public string PlayerName { get; private set; } = "???";

	/// <summary>
	/// Remote players are always shown in third person. The local player switches to third person
	/// when the world state asks for it, while spectating, or while scoped into a selfie stick.
	/// UpdateThirdPersonState, UpdateThirdPersonCameraPosition and the hat placement in
	/// _PhysicsProcess all read this.
	/// </summary>
	private bool ShouldBeThirdPerson
	{
		get
		{
			if (!IsLocalPlayer)
			{
				return true;
			}

			if (this.State.LocalPlayerState.ShouldBeThirdPerson)
			{
				return true;
			}

			if (this._isSpectating)
			{
				return true;
			}

			if (this.IsScopedIntoSelfieStick)
			{
				return true;
			}

			return false;
		}
	}

	public bool IsInWater { get; set; }

	/// <summary>
	/// The crouch/sprint state that RpcSetMovementState has applied on this peer. Footstep sounds,
	/// speed, face offset and the nameplate read it. Only the authority also computes
	/// _inputDesiredMovementState from input.
	/// </summary>
	private MovementState _actualMovementState;

	private readonly CachedNode<AnimationPlayer> _animationPlayer = new("AnimationPlayer");
	private StandardMaterial3D _armMaterial = new();
	/// <summary>
	/// The authority refreshes these in _Process. The providers registered in SetupAsLocalPlayer
	/// return them, so readers get the last frame's position without touching nodes.
	/// </summary>
	private Vector3 _cachedFacePosition;
	private Vector3 _cachedFeetPosition;
	private float _cameraStartingLocalY;
	/// <summary>
	/// Summed from captured mouse-motion events in _Input. HandleMouseLook consumes it and resets
	/// it to zero on each physics frame.
	/// </summary>
	private Vector2 _currentMouseDelta;
	/// <summary>
	/// Previous position minus current position, taken at the start of each physics frame. Only its
	/// length is used, as footstep distance.
	/// </summary>
	private Vector3 _displacement;
	/// <summary>
	/// Counts distance walked since the last footstep, not time.
	/// </summary>
	private float _footstepTimer;
	/// <summary>
	/// Set on a Jump press in _Process. HandleInput clears it on the next physics step whether or
	/// not the jump happened, so a press made in mid-air is dropped rather than buffered.
	/// </summary>
	private bool _hasRequestedJump;
	private readonly CachedNode<ApparelAttachPoint> _hatRoot = new("Pivot/ThirdPersonVisual/CrouchScaler/Body/HatRoot");
	private bool _inPointMode;
	private MovementState _inputDesiredMovementState;
	/// <summary>
	/// Zoom level eased toward the scoped item's target. The FOV calculation uses this value plus
	/// one as its zoom ratio.
	/// </summary>
	private float _interpolatedZoomAmount;
	private bool _isMoving;
	private bool _isSpectating;
	/// <summary>
	/// The item most recently equipped on the arms. RpcAnnounceDisplayedHeldItem uses it to avoid
	/// re-equipping the same item, and HostCatchUpIncomingPlayer sends it to new peers.
	/// </summary>
	private ItemId _lastDisplayedItem;
	/// <summary>
	/// The fallback biome for CurrentBiome once every occupied biome has been exited.
	/// </summary>
	private BiomeEnum _lastEnteredBiome;
	private readonly CachedNode<AudioListener3D> _audioListener3D = new("Pivot/CameraSwivel/AudioListener3D");
	private readonly CachedResource<StandardMaterial3D> _baseMaterial = new("res://Art/Materials/PlayerMaterialBase.tres");
	private StandardMaterial3D _bodyMaterial = new();
	private readonly CachedNode<CollisionShape3D> _bodyColliderShape = new("Collider");
	private BirdGame.Cosmetic.ApparelAttachPoint HatRoot => _hatRoot.Get(this);
	/// <summary>
	/// Y position of the last grounded physics frame, used for the fall-distance achievement. The
	/// warp handler sets it to null so a teleport never counts as a fall.
	/// </summary>
	private float? _lastFloorHeight;
	private readonly CachedNode<Camera3D> _camera = new("Pivot/CameraSwivel/Camera");
	private readonly CachedNode<AudioStreamPlayer3D> _cameraSound = new("CameraShutter");
	private readonly CachedNode<Node3D> _cameraSwivel = new("Pivot/CameraSwivel");
	/// <summary>
	/// Holds the unsubscribe actions added by SetupAsLocalPlayer. It stays null for remote players,
	/// and _ExitTree invokes it.
	/// </summary>
	private System.Action _onDestroy;
	/// <summary>
	/// Seconds the authority waits before removing the loading scrim. _Process skips all input
	/// handling until this has run out.
	/// </summary>
	private float _loadInCooldown = 0.15f;
	private readonly ParentCore _core = new();
	private readonly ParentWorldOwner _worldOwner = new();
	private Vector3 _previousPosition;
	private readonly CachedNode<RandomizedSound3D> _crouchDownSound = new("CrouchSounds/CrouchDown");
	/// <summary>
	/// Both capsules are replaced in _EnterTree by per-instance duplicates of the collider's shape.
	/// The values created here only last until then.
	/// </summary>
	private CapsuleShape3D _crouchedShape = new();
	private readonly CachedNode<RandomizedSound3D> _crouchUpSound = new("CrouchSounds/CrouchUp");
	private readonly CachedNode<RoundRobinSoundPlayer3D> _footstepCenter = new("FootstepSounds/Center");
	/// <summary>
	/// Cleared and refilled on every movement-state change. _PhysicsProcess advances it on every
	/// peer.
	/// </summary>
	private SequenceTween _movementStateTween = new();
	private readonly CachedNode<NameplateLocator> _nameplateLocator = new("NameplateLocator");
	/// <summary>
	/// Biomes in the order they were entered. Add does not reject duplicates, and Remove drops only
	/// the first match, so overlapping volumes of the same biome are each counted.
	/// </summary>
	private readonly List<BiomeEnum> _occupiedBiomes = [];
	private readonly CachedNode<Node3D> _pivot = new("Pivot");
	private readonly CachedNode<PlayerUi> _playerUi = new("../../../UI");
	/// <summary>
	/// While crouched, this area (given the standing capsule in _EnterTree) detects whether there
	/// is room to stand up.
	/// </summary>
	private readonly CachedNode<Area3D> _standingArea = new("StandingArea");
	private readonly CachedNode<CollisionShape3D> _standingAreaShape = new("StandingArea/Collider");
	private CapsuleShape3D _standingShape = new();
	/// <summary>
	/// Sprinting while moving raises it by dt and anything else lowers it. _Process then subtracts
	/// 25 times its value from the FOV, so a value of 0.1 narrows the view by 2.5 degrees.
	/// </summary>
	private ClampedFloat _sprintTime = new(0f, 0.1f);
	private readonly CachedNode<Node3D> _thirdPersonCameraLocatorBack = new("Pivot/CameraSwivel/ThirdPersonCameraLocator");
	private readonly CachedNode<Node3D> _thirdPersonCameraLocatorFront = new("Pivot/CameraSwivel/ThirdPersonCameraLocatorFront");
	private bool _userWantsToCrouch;
	private bool _userWantsToSprint;
	/// <summary>
	/// X is applied to both horizontal scale axes and Y to the height of the third-person crouch
	/// scaler.
	/// </summary>
	private readonly TweenableVector2 _tweenableCrouchScaler = new(Vector2.One);
	/// <summary>
	/// HandleMovementState copies this value into the camera swivel's local Y on every physics
	/// frame.
	/// </summary>
	private readonly TweenableFloat _tweenableLocalCameraHeight = new();
	private readonly CachedNode<CaptureBus> _voiceCaptureBus = new("VoipPlaybackRaw/CaptureBus");
	private readonly CachedNode<PlayerFirstPersonVisuals> _visualsFirstPerson = new("Pivot/CameraSwivel/Camera/FirstPersonVisual");
	private readonly CachedNode<PlayerThirdPersonVisuals> _visualsThirdPerson = new("Pivot/ThirdPersonVisual");
	private readonly CachedNode<VoiceStinkArea> _voiceStinkArea = new("Pivot/VoicePivot/VoiceStinkArea");
	private readonly CachedNode<Node3D> _voicePivot = new("Pivot/VoicePivot");
	private readonly CachedAncestor<World> _world = new();
	private readonly CachedNode<VoipPlayback> _voipPlaybackRaw = new("VoipPlaybackRaw");
	private readonly CachedNode<VoipPlaybackSpatial> _voipPlaybackSpatial = new("VoipPlaybackSpatial");

	public ulong SteamId { get; private set; }
	/// <summary>
	/// Floor state from the previous footstep check, used to detect the frame the player lands.
	/// </summary>
	bool _wasOnFloor;

	public event System.Action<CosmeticsStructure> CosmeticsApplied;
	public CosmeticsStructure CurrentVisibleCosmetics { get; private set; }

	/// <summary>
	/// Used only when the floor under the player has no footstep material. Water overrides the
	/// biome's footstep set.
	/// </summary>
	private FootstepSounds CurrentFootstepSounds => IsInWater
		? FootstepSoundsEnumExtensions.ReadOrDefault(FootstepSoundsEnum.Underwater)
		: FootstepSoundsEnumExtensions.ReadOrDefault(BiomeEnumExtensions.ReadOrDefault(this.CurrentBiome).FootstepSounds);

	/// <summary>
	/// The most recently entered biome that is still occupied. If none is occupied, it returns the
	/// last entered biome even though the player has left it.
	/// </summary>
	private BiomeEnum CurrentBiome => this._occupiedBiomes.Count == 0
		? this._lastEnteredBiome
		: this._occupiedBiomes.Last();

	/// <summary>
	/// Read fresh each frame. Sprint and scope changes are applied to a local copy of it, never to
	/// the setting.
	/// </summary>
	private float BaseFov => this.CoreState.SerializedState.Settings.Fov;
	private WorldState State => this._worldOwner.State(this);
	private GameCoreState CoreState => this._core.State(this);
	private PlayerUi PlayerUi => this._playerUi.Get(this);
	private Camera3D Camera3D => this._camera.Get(this);
	private AudioListener3D AudioListener3D => this._audioListener3D.Get(this);
	private Node3D Pivot => this._pivot.Get(this);
	private Node3D CameraSwivel => this._cameraSwivel.Get(this);
	private NameplateLocator NameplateLocator => this._nameplateLocator.Get(this);
	public CaptureBus VoiceCaptureBus => this._voiceCaptureBus.Get(this);
	private VoipPlaybackSpatial VoipPlaybackSpatial => this._voipPlaybackSpatial.Get(this);
	private VoipPlayback VoipPlaybackRaw => this._voipPlaybackRaw.Get(this);

	public VoiceStinkArea VoiceStinkArea => this._voiceStinkArea.Get(this);
	public Vector3 NameplateLocatorPosition => this.NameplateLocator.GlobalPosition;
	public bool IsLocalPlayer { get; private set; }
	public int StarCount { get; private set; }

	/// <summary>
	/// Needs both the world-wide scoped flag and a selfie stick as the current hotbar item.
	/// </summary>
	private bool IsScopedIntoSelfieStick => this.State.LocalPlayerState.IsScoped && this.IsHoldingSelfieStick;

	private bool IsHoldingSelfieStick
	{
		get
		{
			var currentItem = this.State.Hotbar.CurrentItem;
			if (currentItem == null)
			{
				return false;
			}

			return currentItem.ItemId.ItemType == ItemTypeEnum.SelfieStick;
		}
	}

	/// <summary>
	/// Sends this player's last known values only to the new peer, through RpcId. Each call lands
	/// in the same announce RPC the owner uses, so the joiner ends up in the same state as existing
	/// peers.
	/// </summary>
	public void HostCatchUpIncomingPlayer(long newPlayerId, int thisPlayersId)
	{
		LocalClient.Print($"HOST: Catching up Player[{newPlayerId}] on Player[{thisPlayersId}]");
		this.RpcId(newPlayerId, MethodName.RpcAnnounceCosmetics, this.CurrentVisibleCosmetics.ToBytes());
		this.RpcId(newPlayerId, MethodName.RpcAnnounceUsername, this.PlayerName);
		this.RpcId(newPlayerId, MethodName.RpcAnnounceSteamId, this.SteamId);
		this.RpcId(newPlayerId, MethodName.RpcAnnounceStarCount, this.StarCount);
		this.RpcId(newPlayerId, MethodName.RpcAnnounceDisplayedHeldItem, this._lastDisplayedItem.ToBytes());
	}

	public override void _EnterTree()
	{
		// int.Parse throws if the node name is not numeric, so player nodes must be named by peer
		// id. Authority is set first because IsMultiplayerAuthoritySafe below depends on it.
		var id = int.Parse(this.Name);
		this.SetMultiplayerAuthority(id);
		this.VoipPlaybackRaw.SetSteamChannel(id);
		this.State.PlayerList.AddPlayer(this);
		if (this.IsMultiplayerAuthoritySafe())
		{
			this._world.GetOrNull(this)?.SetLocalPlayer(this);
		}

		LocalClient.Print($"Player Node created for peer: {id}");
		this.CoreState.SerializedState.Settings.PlayerVolumeChanged += this.OnPlayerVolumeChanged;
		// Duplicating the shape gives each player its own capsules, so crouch changes never touch
		// the shared scene resource.
		this._standingShape = (CapsuleShape3D)this._bodyColliderShape.Get(this).Shape.Duplicate(true);
		this._crouchedShape = (CapsuleShape3D)this._bodyColliderShape.Get(this).Shape.Duplicate(true);
		// The crouched capsule has half the height and 0.1 more radius; height 2 and radius 0.5
		// become height 1 and radius 0.6.
		this._crouchedShape.Height /= 2f;
		this._crouchedShape.Radius += 0.1f;
		// The standing area always keeps the standing capsule, so it measures full-height
		// clearance even while the body uses the crouched one.
		this._standingAreaShape.Get(this).Shape = this._standingShape;
		// Records the standing camera height that AnimateFirstPersonMovementState tweens away from
		// and back to.
		this._cameraStartingLocalY = this.CameraSwivel.Position.Y;
		this._tweenableLocalCameraHeight.Value = this.CameraSwivel.Position.Y;
	}

	public void OnBirdLeftHead()
	{
		// Spawns a decal on roughly one in four departures.
		if (Global.DirtyRandom.NextFloat() < 0.25f)
		{
			this.SpawnPoopDecal();
		}
	}

	public override void _ExitTree()
	{
		LocalClient.Print($"Player Node destroyed: {this.Name}");
		// Runs on every peer, so each one prints the disconnect message locally. _onDestroy then
		// removes the local player's save-file and world subscriptions.
		this.State.TextChat.AnnounceLocally(this.CoreState.TranslatedFromId(LocalizationTableIds.BirdDisconnected, this.PlayerName));
		State.PlayerList.RemovePlayer(this);
		this._onDestroy?.Invoke();

		this.CoreState.SerializedState.Settings.PlayerVolumeChanged -= this.OnPlayerVolumeChanged;
	}
	
	private void OnPlayerVolumeChanged(ulong steamId, float volume)
	{
		// Volume changes arrive for all players, so only the entry matching this player's
		// announced SteamId is applied.
		if (steamId == this.SteamId)
		{
			this.VoipPlaybackSpatial.VolumeLinear = volume;
		}
	}

	/// <summary>
	/// Runs every frame on every peer. The selfie stick's own camera model is hidden while looking
	/// through it. Scoping with any other scoped item hides both visual sets so nothing blocks the
	/// local view.
	/// </summary>
	private void UpdateThirdPersonState()
	{
		this._visualsThirdPerson.Get(this).Visible = this.ShouldBeThirdPerson;
		this._visualsFirstPerson.Get(this).Visible = !this.ShouldBeThirdPerson;
		if (this._visualsThirdPerson.Get(this).Arms.HeldItemModel is SelfieStickFunctional selfieStickFunctional)
		{
			selfieStickFunctional.SetCameraVisibility(!this.IsScopedIntoSelfieStick);
		}

		if (this.IsLocalPlayer && this.State.LocalPlayerState.IsScoped && !this.IsScopedIntoSelfieStick)
		{
			this._visualsThirdPerson.Get(this).Visible = false;
			this._visualsFirstPerson.Get(this).Visible = false;
		}
	}

	public override void _Ready()
	{
		// Each player gets its own copies of the base material so its colours can change
		// independently. If the cast fails, the default material created at construction is kept.
		this._bodyMaterial = this._baseMaterial.GetOrLoad().Duplicate(true) as StandardMaterial3D ?? this._bodyMaterial;
		this._armMaterial = this._baseMaterial.GetOrLoad().Duplicate(true) as StandardMaterial3D ?? this._armMaterial;
		AssignMaterial(this.Pivot, this._bodyMaterial, this._armMaterial);
		this.SetupVoip();
		if (this.IsMultiplayerAuthoritySafe())
		{
			LocalClient.Print($"{this.Name} is the Local player");
			this.SetupAsLocalPlayer();
		}
		else
		{
			LocalClient.Print($"{this.Name} is a Remote player");
		}
	}

	/// <summary>
	/// Both players share one generator stream. Samples pushed into the raw player are forwarded to
	/// the spatial player through SamplesPushed.
	/// </summary>
	private void SetupVoip()
	{
		var stream = CreateVoipPlaybackGenerator();
		this.VoipPlaybackRaw.Stream = stream;
		this.VoipPlaybackSpatial.Stream = stream;
		this.VoipPlaybackRaw.Setup();
		this.VoipPlaybackSpatial.Setup();
		this.VoipPlaybackRaw.SamplesPushed += this.VoipPlaybackSpatial.PushSamples;
	}

	/// <summary>
	/// Mix rate comes from Steam's optimal voice sample rate, with a 0.2 second buffer.
	/// </summary>
	public static AudioStreamGenerator CreateVoipPlaybackGenerator() => new()
	{
		MixRate = (int)SteamWrapper.Instance.GetVoiceOptimalSampleRate(),
		BufferLength = 0.2f
	};

	/// <summary>
	/// Sets the position of the player on all peers
	/// </summary>
	/// <param name="globalPosition">Position to call</param>
	/// <param name="facingRotation">Radians yaw rotation</param>
	public void OwnerSetPosition(Vector3 globalPosition, float facingRotation)
	{
		// Rpc with CallLocal applies the move on the calling peer as well as on every other peer.
		this.Rpc(MethodName.RpcSetPosition, globalPosition, facingRotation);
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
	private void RpcSetPosition(Vector3 globalPosition, float facingRotation)
	{
		this.GlobalPosition = globalPosition;
		// Yaw is applied to Pivot, not the body, because mouse look and movement direction both
		// use Pivot's rotation.
		this.Pivot.Rotation = new Vector3(0, facingRotation, 0);
	}

	/// <summary>
	/// Only MeshWithPlayerMaterial descendants change, and only their surface 0. Arm parts get the
	/// arm material, body parts the body material, and other parts are left alone.
	/// </summary>
	public static void AssignMaterial(Node3D pivot, StandardMaterial3D bodyMaterial, StandardMaterial3D armMaterial)
	{
		foreach (var child in pivot.GetAllDescendants(false))
		{
			if (child is not MeshWithPlayerMaterial meshWithPlayerMaterial)
			{
				continue;
			}

			if (meshWithPlayerMaterial.PlayerBodyPart == PlayerBodyPart.Arm)
			{
				meshWithPlayerMaterial.SetSurfaceOverrideMaterial(0, armMaterial);
			}
			else if (meshWithPlayerMaterial.PlayerBodyPart == PlayerBodyPart.Body)
			{
				meshWithPlayerMaterial.SetSurfaceOverrideMaterial(0, bodyMaterial);
			}
		}
	}

	private void SetupAsLocalPlayer()
	{
		this.IsLocalPlayer = true;
		// Providers let shared world state ask for the local player's positions and facing without
		// holding a reference to this node.
		this.State.LocalPlayerState.FeetPosition.SetProvider(() => this._cachedFeetPosition);
		this.State.LocalPlayerState.FacePosition.SetProvider(() => this._cachedFacePosition);
		this.State.LocalPlayerState.FacingDirection.SetProvider(() =>
		{
			var cameraSwivelTransform = this.CameraSwivel.GlobalTransform;
			// Forward in Godot is the negative Z axis of the basis, which gives the camera's look
			// direction including pitch.
			var cameraSwivelForward = -cameraSwivelTransform.Basis.Z.Normalized();
			return cameraSwivelForward;
		});
		this.State.LocalPlayerState.PlayerWarpRequested += (vec, angle) =>
		{
			// Clearing _lastFloorHeight and velocity keeps a warp from counting as a fall or
			// carrying momentum to the new spot.
			this._lastFloorHeight = null;
			this.GlobalPosition = vec;
			this.Pivot.Rotation = new Vector3(0, angle, 0);
			this.Velocity = Vector3.Zero;
		};
		this.State.Debug.Spectator.ReturnedToPlayer += () =>
		{
			this.Camera3D.Current = true;
			this._isSpectating = false;
		};
		this.State.Debug.Spectator.TargetSet += _ => { this._isSpectating = true; };
		this.State.LocalPlayerState.DoItemAnimationRequested += this.BroadcastUseItemAnimation;
		this.State.LocalPlayerState.GuidebookModelVisibilityChanged += this.ShowGuidebook3D;
		this.State.Hotbar.SelectedItemIndexChanged += this.OnItemChanged;
		this.Camera3D.Current = true;
		this.AudioListener3D.MakeCurrent();
		this.CoreState.MouseLock.BottomLevelSetting = Input.MouseModeEnum.Captured;
		// Announces the currently selected item once at startup, because SelectedItemIndexChanged
		// only fires on later changes.
		this.OnItemChanged(this.State.Hotbar.SelectedItemIndex);
		// The local player never sees its own nameplate.
		this.NameplateLocator.QueueFreeNameplate();
		
		LocalClient.Print("Local Player is announcing name and ID");
		// Broadcasts the name, SteamId and star count with CallLocal, so this peer's own copies
		// are set through the same path as remote peers.
		this.Rpc(MethodName.RpcAnnounceUsername, SteamWrapper.Instance.GetPersonaName());
		this.Rpc(MethodName.RpcAnnounceSteamId, SteamWrapper.Instance.GetSteamId());
		this.Rpc(MethodName.RpcAnnounceStarCount, this.LocalCalculateTotalObtainedStars());

		this.State.LocalPlayerState.CosmeticsChanged += this.ClientAnnounceChangedCosmetics;

		this.CoreState.SerializedState.SaveFile.Inventory.InventoryChanged += this.OnLocalInventoryChanged;
		this.CoreState.SerializedState.SaveFile.Guidebook.Changed += this.ClientAnnounceStarCountChange;

		this.CoreState.SerializedState.SaveFile.Film.PhotoTaken += this.OnPhotoTaken;
		this.CoreState.SerializedState.SaveFile.Film.PhotoTakeFailed += this.OnFailedPhoto;

		// These handlers live on long-lived save-file and world objects; _ExitTree removes them
		// through _onDestroy.
		this._onDestroy += () =>
		{
			this.State.LocalPlayerState.CosmeticsChanged -= this.ClientAnnounceChangedCosmetics;
			this.CoreState.SerializedState.SaveFile.Inventory.InventoryChanged -= this.OnLocalInventoryChanged;
			this.CoreState.SerializedState.SaveFile.Guidebook.Changed -= this.ClientAnnounceStarCountChange;
			this.CoreState.SerializedState.SaveFile.Film.PhotoTaken -= this.OnPhotoTaken;
			this.CoreState.SerializedState.SaveFile.Film.PhotoTakeFailed -= this.OnFailedPhoto;
		};

		// The local voice is not played back spatially on its own player, and the raw player is
		// switched to loopback.
		this.VoipPlaybackSpatial.Stop();
		this.VoipPlaybackRaw.IsLoopback = true;
		// Forces an initial cosmetics broadcast; it is sent only if the saved cosmetics differ
		// from what is currently shown.
		this.ClientAnnounceChangedCosmetics();
		this.UpdateThirdPersonState();
	}

	private void BroadcastUseItemAnimation(ClientItem item) => this.Rpc(MethodName.RpcUseItemAnimation, (int)item.ItemType());

	/// <summary>
	/// Authority-only RPC, so only the owning peer can trigger arm animations for this player;
	/// CallLocal plays them on the owner too.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
	private void RpcUseItemAnimation(ItemTypeEnum itemType)
	{
		this._visualsThirdPerson.Get(this).Arms.AnimateUseItem(itemType);
		this._visualsFirstPerson.Get(this).Arms.AnimateUseItem(itemType);
	}

	private void ShowGuidebook3D(bool shouldShow) => this._visualsThirdPerson.Get(this).ShowGuidebook3D(shouldShow);
	/// <summary>
	/// A failed photo plays the shutter at pitch 2 to 2.1 and a successful one at 1 to 1.1, so the
	/// two are easy to tell apart.
	/// </summary>
	private void OnFailedPhoto() => this.Rpc(MethodName.RpcPlayCameraSound, 2, 2.1f);
	private void OnPhotoTaken(Photograph obj) => this.Rpc(MethodName.RpcPlayCameraSound, 1, 1.1f);

	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
	private void RpcPlayCameraSound(float lowPitch, float highPitch)
	{
		this._cameraSound.Get(this).PitchScale = Global.DirtyRandom.NextFloat(lowPitch, highPitch);
		this._cameraSound.Get(this).Play();
	}

	private void ClientAnnounceStarCountChange()
	{
		this.Rpc(MethodName.RpcAnnounceStarCount, this.LocalCalculateTotalObtainedStars());
	}

	/// <summary>
	/// Sums the obtained stars of every bird species in the current level's list from the local
	/// save file.
	/// </summary>
	private int LocalCalculateTotalObtainedStars() =>
			GameConstants.AllBirdData.AllBirdSpeciesSortedForLevel(this.State.CurrentLevel)
			.Sum(bird => this.CoreState.SerializedState.SaveFile.Guidebook.CountObtainedStarsForBird(bird.UidAsEnum()));

	private void OnLocalInventoryChanged()
	{
		var currentHeldItemThroughHotbar = this.State.Hotbar.CurrentItem?.ItemId;
		// Inventory changes that leave the displayed item unchanged send no RPC; a consumed or
		// replaced held item triggers a re-announce.
		if (this._lastDisplayedItem != currentHeldItemThroughHotbar)
		{
			this.OnItemChanged(this.State.Hotbar.SelectedItemIndex);
		}
	}

	/// <summary>
	/// When the Inventory has it's slot selection changed, this will run.
	/// </summary>
	private void OnItemChanged(int newItemIndex)
	{
		var newItemId =
			this.State.Hotbar.CurrentItem?.ItemId ?? ItemId.Empty;
		this.Rpc(MethodName.RpcAnnounceDisplayedHeldItem, newItemId.ToBytes());
	}

	/// <summary>
	/// UnreliableOrdered means older updates may be dropped but never applied after newer ones. The
	/// arms are re-equipped only when the item actually changes.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.UnreliableOrdered)]
	private void RpcAnnounceDisplayedHeldItem(byte[] itemIdAsBytes)
	{
		var currentItem = itemIdAsBytes.FromBytes<ItemId>();
		if (currentItem != this._lastDisplayedItem)
		{
			this._visualsThirdPerson.Get(this).Arms.EquipNewItem(currentItem);
			this._visualsFirstPerson.Get(this).Arms.EquipNewItem(currentItem);
		}

		this._lastDisplayedItem = currentItem;
	}

	private void SetLocalCameraRotation()
	{
		// Pitch is clamped to the range -70 to 80 degrees after every look update.
		var verticalLookingAngle = float.Clamp(this.CameraSwivel.Rotation.X, float.DegreesToRadians(LookAngleLowDegrees), float.DegreesToRadians(LookAngleHighDegrees));
		this.CameraSwivel.Rotation = this.CameraSwivel.Rotation with { X = verticalLookingAngle };
	}

	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
	private void RpcSetVoicePivotRotation(float cameraRotationX) => this._voicePivot.Get(this).Rotation = this._voicePivot.Get(this).Rotation with { X = cameraRotationX };

	private const int LookAngleLowDegrees = -70;
	private const int LookAngleHighDegrees = 80;

	public override void _Process(double delta)
	{
		// Runs before the authority check so remote players' visibility also follows
		// ShouldBeThirdPerson.
		this.UpdateThirdPersonState();
		if (!this.IsMultiplayerAuthoritySafe())
		{
			return;
		}

		// Cached before the load-in early return, so the position providers are valid from the
		// first frame.
		this._cachedFacePosition = this.CameraSwivel.GlobalPosition;
		this._cachedFeetPosition = this.GlobalPosition;
		var settings = this.CoreState.SerializedState.Settings;
		var actualInput = this.CoreState.Input.NormalWorld;
		var dt = (float)delta;

		// Local Camera Updates
		this.Camera3D.Far = settings.DrawDistance;

		// Load in on level start
		if (this._loadInCooldown >= 0F)
		{
			// For the first 0.15 s the authority only counts down. When the count reaches zero it
			// clears the loading scrim once, and this block returns for that frame as well.
			this._loadInCooldown -= dt;
			if (this._loadInCooldown <= 0F)
			{
				this.OnFinishedLoad();
			}

			return;
		}

		// User Inputs
		settings.CrouchMode.CalculateToggleOrHoldInput(actualInput, StringNameCache.Crouch, ref this._userWantsToCrouch);
		// Toggle or hold behaviour comes from settings, and the result is kept in the ref fields
		// across frames.
		settings.SprintMode.CalculateToggleOrHoldInput(actualInput, StringNameCache.Sprint, ref this._userWantsToSprint);

		if (actualInput.IsActionJustPressed(StringNameCache.Jump))
		{
			this._hasRequestedJump = true;
		}

		if (actualInput.IsActionJustPressed(StringNameCache.Interact))
		{
			var interactable = this.State.LocalPlayerState.Interactable;
			if (interactable != null && interactable.CanInteract())
			{
				interactable.OnInteract();
			}
		}

		// Only the desired state is computed here; _PhysicsProcess sends it via RPC when it
		// differs from the applied state.
		this._inputDesiredMovementState = this.CalculateDesiredMovementState();

		var baseFov = this.BaseFov;

		// Handle Sprinting visuals
		if (this._actualMovementState.IsSprinting)
		{
			// The sprint timer rises only while sprinting with non-zero velocity, so standing
			// still with sprint held eases the FOV back.
			if (this.Velocity.LengthSquared() > 0)
			{
				this._sprintTime += dt;
			}
			else
			{
				this._sprintTime -= dt;
			}
		}
		else
		{
			this._sprintTime -= dt;
		}

		baseFov -= (float)this._sprintTime * 25;

		// Player Camera Visuals
		// Zoom with item modification
		var currentItem = this.State.Hotbar.CurrentItem;
		float targetZoomLevel = 0f;
		var wasScoped = this.State.LocalPlayerState.IsScoped;
		// The scoped flag is reset each frame and set again only while a scoped item is held, so
		// switching away from such an item unscopes at once.
		this.State.LocalPlayerState.IsScoped = false;
		if (currentItem is ClientItemWithScope withZoom)
		{
			if (withZoom.IsScoped)
			{
				// A scoped view always starts from a 90 degree base, ignoring the FOV setting and
				// the sprint narrowing.
				baseFov = 90;
				targetZoomLevel = withZoom.TargetZoomLevel;
			}

			this.State.LocalPlayerState.IsScoped = withZoom.IsScoped;

			// Selfie sticks scope without the arm animation, so animateZoom is false for them.
			var animateZoom = withZoom is not SelfieStickItem;
			if (withZoom.IsScoped && !wasScoped)
			{
				this.Rpc(MethodName.RpcSetScopeState, true, animateZoom);
			}
			else if (!withZoom.IsScoped && wasScoped)
			{
				this.Rpc(MethodName.RpcSetScopeState, false, animateZoom);
			}
		}

		// Apply final camera FOV
		var newFov = Math.Clamp(this.GetFovForZoom(baseFov, this._interpolatedZoomAmount + 1), 1f, 179f);
		// The FOV above uses last frame's zoom. With smooth scroll the zoom then moves halfway to
		// the target each frame, for example 0 toward 4 goes 2, 3, 3.5; without it, it jumps
		// straight to the target.
		if (!this.CoreState.SerializedState.Settings.SmoothScroll)
		{
			this._interpolatedZoomAmount = targetZoomLevel;
		}
		else
		{
			this._interpolatedZoomAmount = float.Lerp(this._interpolatedZoomAmount, targetZoomLevel, 0.5f);
		}

		this.Camera3D.Fov = newFov;

		this.HandleEmotes();
	}

	private void UpdateThirdPersonCameraPosition()
	{
		// The locator decides where the camera goes; a null locator snaps the camera back to the
		// first-person origin.
		var (thirdPersonLocator, shouldBeInFrontOfPlayer) = this.GetThirdPersonLocator();

		if (this.ShouldBeThirdPerson && thirdPersonLocator is not null)
		{
			// Front and back locators cast a ray from the swivel toward the locator, so the camera
			// stops at the first blocker instead of clipping through walls.
			if (shouldBeInFrontOfPlayer)
			{
				this.Camera3D.Rotation = thirdPersonLocator.Rotation;

				var from = this.CameraSwivel.ToGlobal(Vector3.Zero);
				var to = thirdPersonLocator.GlobalPosition;
				var direction = to - from;
				var raycastResult = this.State.RaycastWithWorldPlayerBlockers(from, direction);
				if (raycastResult != null)
				{
					this.Camera3D.GlobalPosition = raycastResult.Value.Position;
				}
				else
				{
					this.Camera3D.Position = thirdPersonLocator.Position;
				}
			}
			else
			{
				// The selfie-stick camera is placed at the stick's locator, turned half a turn
				// around Y to face back at the player.
				this.Camera3D.Rotation = new Vector3(0, Mathf.Pi, 0);

				Vector3 from = this.CameraSwivel.ToGlobal(Vector3.Zero);
				Vector3 to = thirdPersonLocator.GlobalPosition;
				var diff = to - from;

				this.Camera3D.GlobalPosition = from + diff;
			}
		}
		else
		{
			this.Camera3D.Position = Vector3.Zero;
			this.Camera3D.Rotation = Vector3.Zero;
		}
	}

	/// <summary>
	/// Order of precedence: a selfie stick in scope, then the front view, then the back view,
	/// otherwise no third-person locator.
	/// </summary>
	private (Node3D thirdPersonLocator, bool shouldBeInFrontOfPlayer) GetThirdPersonLocator()
	{
		if (this.IsScopedIntoSelfieStick)
		{
			if (this._visualsThirdPerson.Get(this).Arms.HeldItemModel is SelfieStickFunctional item)
			{
				return (item.CameraLocator, false);
			}

			// When scoped into a selfie stick whose model is not yet spawned, the front locator is
			// used.
			return (this._thirdPersonCameraLocatorFront.Get(this), true);
		}

		if (this.State.LocalPlayerState.DesiredThirdPersonState == ThirdPersonState.CameraInFront)
		{
			return (this._thirdPersonCameraLocatorFront.Get(this), true);
		}

		if (this.State.LocalPlayerState.DesiredThirdPersonState == ThirdPersonState.CameraBehind)
		{
			return (this._thirdPersonCameraLocatorBack.Get(this), true);
		}

		return (null, false);
	}

	private void HandleMovementState()
	{
		if (this._actualMovementState.IsCrouched)
		{
			// The collider is swapped each physics frame, and its Y offset is half the capsule
			// height so the capsule's bottom stays at the body origin.
			this._visualsThirdPerson.Get(this).CrouchScaler.Scale = new Vector3(1, 0.5f, 1);
			this._bodyColliderShape.Get(this).Shape = this._crouchedShape;
			this._bodyColliderShape.Get(this).Position = new Vector3(0, this._crouchedShape.Height / 2, 0);
		}
		else
		{
			this._visualsThirdPerson.Get(this).CrouchScaler.Scale = new Vector3(1, 1, 1);
			this._bodyColliderShape.Get(this).Shape = this._standingShape;
			this._bodyColliderShape.Get(this).Position = new Vector3(0, this._standingShape.Height / 2, 0);
		}

		// The camera swivel height comes from the tweened value that
		// AnimateFirstPersonMovementState drives.
		this.CameraSwivel.Position = this.CameraSwivel.Position with { Y = this._tweenableLocalCameraHeight };

		// The final scale comes from the tweened value, for example (0.9, 0.5) becomes (0.9, 0.5,
		// 0.9).
		this._visualsThirdPerson.Get(this).CrouchScaler.Scale = new Vector3(this._tweenableCrouchScaler.Value.X, this._tweenableCrouchScaler.Value.Y, this._tweenableCrouchScaler.Value.X);
	}

	private MovementState CalculateDesiredMovementState()
	{
		var outState = new MovementState();

		this._standingAreaShape.Get(this).DebugColor = Colors.White;
		// The blocking check only runs while already crouched, so a standing player is never
		// forced down. It keeps the crouch while any other body that has collision mask bit 1 set
		// overlaps the standing capsule.
		if (this._actualMovementState.IsCrouched)
		{
			var overlappingBodies = this._standingArea.Get(this).GetOverlappingBodies();
			foreach (var body in overlappingBodies)
			{
				if (body == this) continue; 
				if (body is CollisionObject3D co3d && co3d.GetCollisionMaskValue(1))
				{
					// Orange debug colour marks a blocked stand-up; white is reset at the start of
					// each call.
					this._standingAreaShape.Get(this).DebugColor = Colors.Orange;
					outState.IsCrouched = true;
				}
			}
		}

		if (this._userWantsToCrouch)
		{
			outState.IsCrouched = true;
		}

		if (this._userWantsToSprint)
		{
			outState.IsSprinting = true;
		}

		return outState;
	}

	/// <summary>
	/// Authority-only: the owner sends its movement state and every peer, itself included via
	/// CallLocal, applies it. The change handler receives the old and new states before the new one
	/// is stored.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
	private void RpcSetMovementState(byte[] movementStateBytes)
	{
		var newMovementState = movementStateBytes.FromBytes<MovementState>();
		if (newMovementState != this._actualMovementState)
		{
			this.OnChangedMovementState(this._actualMovementState, newMovementState);
		}

		this._actualMovementState = newMovementState;
	}

	private void OnChangedMovementState(MovementState previous, MovementState current)
	{
		// Clearing drops any unfinished crouch or stand tween, so the new animation starts from
		// the current tweened values.
		this._movementStateTween.Clear();

		if (!previous.IsCrouched && current.IsCrouched)
		{
			this._crouchDownSound.Get(this).PlayRandom();
		}

		if (previous.IsCrouched && !current.IsCrouched)
		{
			this._crouchUpSound.Get(this).PlayRandom();
		}

		var tween = new MultiplexTween();
		this._movementStateTween.Add(tween);

		// Camera-height tweens run only for the local player, while body-scale tweens run for
		// everyone; both go into one MultiplexTween.
		if (this.IsLocalPlayer)
		{
			var firstPersonTween = new SequenceTween();
			tween.Add(firstPersonTween);
			this.AnimateFirstPersonMovementState(previous, current, firstPersonTween);
		}

		var thirdPersonTween = new SequenceTween();
		tween.Add(thirdPersonTween);
		this.AnimateThirdPersonMovementState(previous, current, thirdPersonTween);
	}

	private void AnimateThirdPersonMovementState(MovementState previous, MovementState current, SequenceTween tween)
	{
		var crouchedState = new Vector2(1.00F, 0.48F);
		var standingState = new Vector2(1.00F, 1.00F);

		if (current.IsCrouched != previous.IsCrouched)
		{
			if (current.IsCrouched)
			{
				// Crouching snaps the scaler to (0.95, 0.34), which is 0.44 minus 0.10. It then
				// eases to (0.9, 0.5) over 0.1 s and settles at (1, 0.48) over 0.2 s.
				tween
					.Add(this._tweenableCrouchScaler.CallbackSetTo(new Vector2(0.95F, 0.44F) - new Vector2(0.0F, 0.10F)))
					.Add(this._tweenableCrouchScaler.TweenTo(new Vector2(0.90F, 0.50F), 0.10F, Ease.CubicSlowFast))
					.Add(this._tweenableCrouchScaler.TweenTo(crouchedState, 0.20F, Ease.CubicSlowFast));
			}
			else
			{
				// Standing overshoots to (0.9, 1.1) over 0.15 s, then settles at (1, 1) over 0.2
				// s.
				tween
					.Add(this._tweenableCrouchScaler.TweenTo(new Vector2(0.90F, 1.10F), 0.15F, Ease.CubicFastSlow))
					.Add(this._tweenableCrouchScaler.TweenTo(standingState, 0.20F, Ease.CubicSlowFast));
			}
		}
	}

	private void AnimateFirstPersonMovementState(MovementState previous, MovementState current, SequenceTween tween)
	{
		// The crouched camera height is the negated starting height times 0.25; a start of 1.6
		// gives -0.4. It dips 0.05 below that first, and standing overshoots 0.05 above the start.
		var cameraLocalPositionCrouched = -this._cameraStartingLocalY * 0.25F;
		var cameraLocalPositionStanding = this._cameraStartingLocalY;

		if (current.IsCrouched != previous.IsCrouched)
		{
			if (current.IsCrouched)
			{
				tween
					.Add(this._tweenableLocalCameraHeight.TweenTo(cameraLocalPositionCrouched - 0.05F, 0.1F, Ease.CubicFastSlow))
					.Add(this._tweenableLocalCameraHeight.TweenTo(cameraLocalPositionCrouched, 0.2F, Ease.CubicSlowFast));
			}
			else
			{
				tween
					.Add(this._tweenableLocalCameraHeight.TweenTo(cameraLocalPositionStanding + 0.05F, 0.15F, Ease.CubicFastSlow))
					.Add(this._tweenableLocalCameraHeight.TweenTo(cameraLocalPositionStanding, 0.1F, Ease.CubicSlowFast));
			}
		}
	}

	private void HandleEmotes()
	{
		// The point-mode flag is fed back into the arms each frame. An animation is broadcast only
		// when the arms return a name.
		var (newPointMode, animationName) = this._visualsThirdPerson.Get(this).Arms.HandleEmotes(this._inPointMode);
		this._inPointMode = newPointMode;
		if (animationName != null)
		{
			this.Rpc(MethodName.RpcPlayRightArmAnimation, animationName);
		}
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
	private void RpcPlayRightArmAnimation(string animationName)
	{
		// Plays on both arm sets for every peer, including the sender through CallLocal.
		this._visualsFirstPerson.Get(this).Arms.PlayAnimationLocally(animationName);
		this._visualsThirdPerson.Get(this).Arms.PlayAnimationLocally(animationName);
	}

	private void HandleMouseLook(float dt)
	{
		var rawMouse = this._currentMouseDelta;
		this._currentMouseDelta = Vector2.Zero;

		// Mouse sensitivity depends on whether the player is scoped.
		var mouseDelta = rawMouse * this.CoreState.SerializedState.Settings.CalculateMouseSensitivity(this.State.LocalPlayerState.IsScoped);

		var thumbstick = this.CoreState.Input.NormalWorld.GetVector(StringNameCache.LookLeft, StringNameCache.LookRight, StringNameCache.LookUp, StringNameCache.LookDown);
		// Any thumbstick input replaces the mouse delta for this frame instead of adding to it.
		if (thumbstick.LengthSquared() > 0)
		{
			mouseDelta = thumbstick * this.CoreState.SerializedState.Settings.CalculateThumbstickLookSensitivity(this.State.LocalPlayerState.IsScoped);
		}

		var settings = this.CoreState.SerializedState.Settings;
		if (settings.InvertX)
		{
			mouseDelta = mouseDelta with { X = -mouseDelta.X };
		}

		if (settings.InvertY)
		{
			mouseDelta = mouseDelta with { Y = -mouseDelta.Y };
		}

		var itemWithScope = this.State.Hotbar.CurrentItem as ClientItemWithScope;
		// While zoomed past the first notch, look speed is divided by the zoom level; a zoom of 4
		// gives a quarter of the normal turn rate.
		if (itemWithScope is { IsScoped: true, TargetZoomNotchIndex: > 0 })
		{
			mouseDelta /= itemWithScope.TargetZoomLevel;
		}

		// Yaw turns the whole Pivot, which HandleInput uses for move direction. Pitch turns only
		// the camera swivel and is clamped right after.
		this.Pivot.RotateY(-mouseDelta.X);
		this.CameraSwivel.RotateX(-mouseDelta.Y);
		this.SetLocalCameraRotation();
	}

	private void OnFinishedLoad()
	{
		this.CoreState.LoadingStatus.RemoveLoadingScrimFlag("gameplay_loading");
	}

	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
	private void RpcSetScopeState(bool shouldScope, bool shouldAnimate)
	{
		// Scope state is still sent for selfie sticks, but with animation off it changes nothing
		// on peers.
		if (!shouldAnimate) return;
		this.AnimateScope(shouldScope);
	}

	private void AnimateScope(bool isScopingIn)
	{
		if (isScopingIn)
		{
			this._visualsThirdPerson.Get(this).Arms.AnimateScopeIn();
			this._visualsFirstPerson.Get(this).Arms.AnimateScopeIn();
		}
		else
		{
			this._visualsThirdPerson.Get(this).Arms.AnimateScopeOut();
			this._visualsFirstPerson.Get(this).Arms.AnimateScopeOut();
		}
	}

	private float GetFovForZoom(float baseFov, float zoomRatio)
	{
		// Narrows the FOV by the zoom ratio through the tangent of the half angle. A base of 90
		// and a ratio of 2 give 2 × atan(1 / 2) ≈ 53.1 degrees, and a ratio of 1 keeps 90.
		return 2 * Mathf.RadToDeg(Mathf.Atan(Mathf.Tan(Mathf.DegToRad(baseFov / 2)) / zoomRatio));
	}

	public override void _Input(InputEvent inputEvent)
	{
		if (!this.IsMultiplayerAuthoritySafe())
		{
			return;
		}

		// Mouse motion is only gathered while the mouse is captured, so cursor movement in menus
		// never turns the camera.
		if (inputEvent is InputEventMouseMotion mouseMotion && Input.MouseMode == Input.MouseModeEnum.Captured)
		{
			this._currentMouseDelta += mouseMotion.Relative;
		}
	}

	public override void _PhysicsProcess(double delta)
	{
		// Displacement is measured from wherever the body ended last frame, so footsteps also work
		// for remote players moved by the network.
		this._displacement = this._previousPosition - this.GlobalPosition;
		this._previousPosition = this.GlobalPosition;
		this.HandleMovementState();
		this.HandleFootstepSound();

		// Puts the hat at its first-person spot when the local view is first person and at its
		// saved spot otherwise.
		if (this.ShouldBeThirdPerson)
		{
			this.HatRoot.GetSpawnedInstance()?.PutAttachPointAtSavedPosition();
		}
		else
		{
			this.HatRoot.GetSpawnedInstance()?.PutAttachPointAtFirstPersonSpot();
		}

		// Tweens get updated on all clients
		this._movementStateTween.UpdateAndClearIfDone((float)delta);
		// The peak volume is read before the authority check because it is used below for the
		// transmit display and the voice pivot.
		var normalPeakVolume = this.VoiceCaptureBus.PeakVolume;
		// Mouth movement follows this player's voice volume on every peer.
		this._visualsThirdPerson.Get(this).SetMouthOpenAmount(this.VoiceCaptureBus.AverageVolume);
		this._visualsThirdPerson.Get(this).HandleFaceOffset(this._actualMovementState);

		if (!this.IsMultiplayerAuthoritySafe())
		{
			return;
		}

		this.HandleMouseLook((float)delta);

		if (this.IsOnFloor())
		{
			if (this._lastFloorHeight is not null)
			{
				if (!Equals(this._lastFloorHeight, this.GlobalPosition.Y))
				{
					// Landing more than 20 units below the last grounded height earns the falling
					// achievement; 30 down to 5 is a 25 unit drop.
					if (this._lastFloorHeight.Value - this.GlobalPosition.Y > 20f)
					{
						this.CoreState.Achievements.TryEarn(AchievementEnum.Falling);
					}
				}
			}

			this._lastFloorHeight = this.GlobalPosition.Y;
		}

		// Saftey Respawn
		if (this.GlobalPosition.Y < -100.0F)
		{
			// Falling below -100 warps to the next spawn point, or to the origin facing 0 if there
			// is none.
			var spawnPoint = this.State.LocalPlayerState.GetNextSpawnPoint();
			this.State.LocalPlayerState.WarpPlayer(spawnPoint?.GlobalPosition ?? Vector3.Zero, spawnPoint?.FacingRotation ?? 0f);
		}

		this.HandleArmBob(delta);

		// A crouch or sprint change is broadcast whenever the desired state differs from the
		// applied one.
		if (this._inputDesiredMovementState != this._actualMovementState)
		{
			this.Rpc(MethodName.RpcSetMovementState, this._inputDesiredMovementState.ToBytes());
		}

		this.PlayerUi.DisplayTransmitVolume(normalPeakVolume, this.CoreState.Voice.IsManuallyRecording);

		if (normalPeakVolume > 0)
		{
			// The pitch is broadcast only while the voice peak is above zero.
			this.Rpc(MethodName.RpcSetVoicePivotRotation, this.CameraSwivel.Rotation.X);
		}

		var vertCamLowerLimit = float.DegreesToRadians(LookAngleLowDegrees);
		var vertCamUpperLimit = float.DegreesToRadians(LookAngleHighDegrees);
		var diff = vertCamUpperLimit - vertCamLowerLimit;
		// Maps pitch to 0..1 across the look limits: -70 degrees gives 0, 80 gives 1, and 5 gives
		// 0.5.
		var normalizedVerticalCameraAngle = (this.CameraSwivel.Rotation.X - vertCamLowerLimit) / diff;
		this.UpdateThirdPersonCameraPosition();
		this._visualsThirdPerson.Get(this).SetFaceHeightPercent(normalizedVerticalCameraAngle);

		var velocity = this.Velocity;

		if (!this.IsOnFloor())
		{
			// Gravity accumulates only while airborne, so grounded vertical velocity is left to
			// MoveAndSlide.
			velocity += this.GetGravity() * (float)delta;
		}

		// Input is applied locally
		velocity = this.HandleInput(velocity);

		this.Velocity = velocity;

		// AnimateBody reads this.Velocity, so the new velocity has to be assigned first.
		this.AnimateBody();

		this.MoveAndSlide();
	}

	private void HandleArmBob(double delta)
	{
		if (this.CoreState.SerializedState.Settings.HandBobbing)
		{
			var dt = (float)delta;
			// Bob strength follows horizontal speed and is zeroed in the air.
			var horizontalVelocity = new Vector2(this.Velocity.X, this.Velocity.Z).Length();
			if (!this.IsOnFloor())
			{
				horizontalVelocity = 0;
			}

			this._visualsFirstPerson.Get(this).UpdateArmBop(horizontalVelocity, dt);
		}
	}

	private void HandleFootstepSound()
	{
		// Runs for every player, since it only needs the floor raycast and the physics-frame
		// displacement.
		var currentFootstepMaterial = this.GetGroundFootstepMaterialOfFloor();
		var isOnFloor = this.IsOnFloor();
		if (isOnFloor && !this._wasOnFloor)
		{
			// Landing plays two steps back to back.
			this.PlayNextFootstepSound(currentFootstepMaterial);
			this.PlayNextFootstepSound(currentFootstepMaterial);
		}

		this._wasOnFloor = isOnFloor;

		var effectiveDisplacement = this._displacement.Length();
		if (isOnFloor && effectiveDisplacement > 0)
		{
			this._footstepTimer += effectiveDisplacement;

			var requiredMovementForFootstep = 1.5f;
			if (this._footstepTimer > requiredMovementForFootstep)
			{
				this.PlayNextFootstepSound(currentFootstepMaterial);
				// Steps sound every 1.5 units of travel, and the remainder carries over; a counter
				// of 1.6 leaves 0.1.
				this._footstepTimer %= requiredMovementForFootstep;
			}
		}
		else if (this.IsLocalPlayer)
		{
			// Only the local player resets the counter when not walking on the floor; remote
			// players keep their partial distance.
			this._footstepTimer = 0f;
		}
	}

	private FootstepSounds GetGroundFootstepMaterialOfFloor()
	{
		// Looks 2 units straight down. Null is returned unless the hit is a StaticBody3D with a
		// FootstepPhysicsMaterial override, which sends the caller to the biome sounds.
		var raycastResult = this.State.RaycastWithWorldPlayerBlockers(this.GlobalPosition, Vector3.Down * 2);
		if (raycastResult is { FoundBody: StaticBody3D floorBody })
		{
			if (floorBody.PhysicsMaterialOverride is FootstepPhysicsMaterial footstepPhysicsMaterial)
			{
				return footstepPhysicsMaterial.FootstepSounds;
			}
		}

		return null;
	}

	private void PlayNextFootstepSound(FootstepSounds footstepSounds)
	{
		var footstepPlayer = this.GetNextStepSoundPlayer();
		// Footstep players are taken in round-robin order. Each one is stopped before its stream
		// is swapped, and sprinting selects the sprint variant.
		footstepPlayer.Stop();
		footstepPlayer.Stream = (footstepSounds ?? this.CurrentFootstepSounds).GetSound(this._actualMovementState.IsSprinting);
		footstepPlayer.Play();
	}

	private AudioStreamPlayer3D GetNextStepSoundPlayer() => this._footstepCenter.Get(this).GetNext();

	private Vector3 HandleInput(Vector3 velocity)
	{
		// A jump happens only when the request and floor contact coincide; the request is cleared
		// either way.
		if (this._hasRequestedJump && this.IsOnFloor())
		{
			velocity.Y = JumpVelocity;
		}

		this._hasRequestedJump = false;

		var inputDir = this.CoreState.Input.NormalWorld.GetVector("move_left", "move_right", "move_forward", "move_backward");
		// Input is rotated by Pivot's yaw. It is normalised only above length 1, so a half-tilted
		// stick still moves at half speed.
		var direction = this.Pivot.Transform.Basis * new Vector3(inputDir.X, 0, inputDir.Y);
		if (direction.LengthSquared() > 1F)
		{
			direction = direction.Normalized();
		}

		var movementSpeedMultiplier = 1f;
		// Multipliers stack: scoped alone gives a quarter of Speed, and crouched and scoped gives
		// 5 × 0.25 × 0.5 = 0.625.
		if (this.State.Hotbar.CurrentItem is ClientItemWithScope { IsScoped: true })
		{
			movementSpeedMultiplier /= 4f;
		}

		if (this._actualMovementState.IsCrouched)
		{
			movementSpeedMultiplier /= 2;
		}

		if (this._actualMovementState.IsSprinting)
		{
			movementSpeedMultiplier *= 1.5f;
		}

		var movementSpeedTotal = Speed * movementSpeedMultiplier;

		// Animation Speed
		this._animationPlayer.Get(this).SpeedScale = movementSpeedMultiplier;

		if (direction != Vector3.Zero)
		{
			velocity.X = direction.X * movementSpeedTotal;
			velocity.Z = direction.Z * movementSpeedTotal;
		}
		else
		{
			// With no input, each horizontal axis moves toward zero by the full speed, so any
			// speed up to that value stops in a single frame.
			velocity.X = Mathf.MoveToward(this.Velocity.X, 0, movementSpeedTotal);
			velocity.Z = Mathf.MoveToward(this.Velocity.Z, 0, movementSpeedTotal);
		}

		return velocity;
	}

	private void AnimateBody()
	{
		var ap = this._animationPlayer.Get(this);
		var horzVelocity = new Vector2(this.Velocity.X, this.Velocity.Z);
		// Animations switch at a horizontal speed of 0.1. Play is called only on a change so the
		// current clip does not restart.
		if (horzVelocity.Length() > 0.1f)
		{
			if (ap.CurrentAnimation != "walk")
			{
				ap.Play("walk");
			}
		}
		else
		{
			if (ap.CurrentAnimation != "idle")
			{
				ap.Play("idle");
			}
		}
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable, CallLocal = true)]
	public void RpcAnnounceStarCount(int starCount)
	{
		LocalClient.Print($"Player[{this.Name}] has announced a star count: {starCount}");
		// Star counts arrive from the owner or from the host's catch-up; the last value received
		// is kept.
		this.StarCount = starCount;
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable, CallLocal = true)]
	public void RpcAnnounceSteamId(ulong steamId)
	{
		LocalClient.Print($"Player[{this.Name}] has announced themself as SteamId {steamId} (aka: {SteamWrapper.Instance.GetFriendPersonaName(steamId)})");
		this.SteamId = steamId;
		// Seeing any other player's SteamId tries to earn the multiplayer achievement. The saved
		// per-player volume is then applied now that the SteamId is known.
		if (!this.IsLocalPlayer)
		{
			this.CoreState.Achievements.TryEarn(AchievementEnum.PlayMultiplayer);
		}
		this.OnPlayerVolumeChanged(this.SteamId, this.CoreState.SerializedState.Settings.GetPlayerVolume(this.SteamId));
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable, CallLocal = true)]
	public void RpcAnnounceUsername(string name)
	{
		this.PlayerName = name;
		this.NameplateLocator.Text = name;
		// The nameplate asks whether this player is crouched; the IsValid check makes it answer
		// false once the node is gone.
		this.NameplateLocator.SetCrouchProvider(new BoolProvider(() => this.IsValid() ? this._actualMovementState.IsCrouched : false));
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable, CallLocal = true)]
	public void RpcAnnounceCosmetics(byte[] bytes)
	{
		// Cosmetics travel as bytes and are rebuilt into the structure before being applied.
		var cosmeticsStructure = bytes.FromBytes<CosmeticsStructure>();
		this.SetupCosmeticsWith(cosmeticsStructure);
	}

	private void SetupCosmeticsWith(CosmeticsStructure cosmeticsStructure)
	{
		// The arm and body materials are the ones AssignMaterial put on every matching mesh, so
		// changing their colours recolours the whole model.
		this._armMaterial.AlbedoColor = cosmeticsStructure.HandColor;
		this._bodyMaterial.AlbedoColor = cosmeticsStructure.BodyColor;
		this.NameplateLocator.Color = cosmeticsStructure.BodyColor;
		this.CurrentVisibleCosmetics = cosmeticsStructure;
		this.CosmeticsApplied?.Invoke(cosmeticsStructure);
	}

	private void ClientAnnounceChangedCosmetics()
	{
		var completeFile = this.CoreState.SerializedState.SaveFile.Cosmetics.GetStructure().ToBytes();
		var current = this.CurrentVisibleCosmetics.ToBytes();
		// Broadcasts only when the saved cosmetics' bytes differ from the ones currently shown,
		// avoiding repeat RPCs.
		if (completeFile.HasDifference(current))
		{
			this.Rpc(MethodName.RpcAnnounceCosmetics, completeFile);
		}
	}

	public void EnterBiome(BiomeEnum biome)
	{
		// Entering makes this the current biome at once, because CurrentBiome reads the last
		// occupied entry.
		this._lastEnteredBiome = biome;
		this._occupiedBiomes.Add(biome);
		this.OnBiomeChanged();
	}

	public void ExitBiome(BiomeEnum biome)
	{
		// Exiting removes one occurrence and falls back to an earlier occupied biome or to
		// _lastEnteredBiome.
		this._occupiedBiomes.Remove(biome);
		this.OnBiomeChanged();
	}

	private void OnBiomeChanged()
	{
		// Biome changes are passed to world state only for the local player.
		if (this.IsLocalPlayer)
		{
			this.State.LocalPlayerState.InvokeBiomeChanged(this._occupiedBiomes.ToArray());
		}
	}

	public void SpawnPoopDecal()
	{
		// The decal itself comes from the third-person visuals.
		this._visualsThirdPerson.Get(this).SpawnPoopDecal();
	}
}
