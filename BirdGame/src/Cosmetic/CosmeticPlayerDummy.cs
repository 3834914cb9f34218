/*
 * Shows a preview bird that wears the player's saved cosmetics or, while a character creator
 * ancestor exists, the item being previewed, and moves its camera to the view for the selected
 * tab. Every display change goes through UpdateDisplay, which sets the eyes, mouth, all apparel
 * attach points and the body and arm colors. _Ready copies the base material and fills the camera
 * table from CosmeticCamera nodes. OnTabChanged snaps to the first view, then tweens to later
 * ones. _Process advances that tween each frame.
 */
using System.Collections.Generic;
using BirdGame.Core;
using BirdGame.Player;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using ExTween;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;

namespace BirdGame.Cosmetic;

public partial class CosmeticPlayerDummy : Node3D
{
	private readonly CachedResource<StandardMaterial3D> _baseMaterial = new("res://Art/Materials/PlayerMaterialBase.tres");
	private readonly CachedNode<ApparelAttachPoint> _binocularAttachPoint = new("Pivot/NOANIM-HeightAdjuster/Arms/BinoRoot");
	private readonly CachedNode<Camera3D> _camera = new("ActualCamera");
	private readonly CachedNode<ApparelAttachPoint> _cameraAttachPoint = new("Pivot/NOANIM-HeightAdjuster/Arms/CameraRoot");
	private readonly CachedAncestor<CharacterCreator> _characterCreator = new();
	private readonly ParentCore _core = new();
	private readonly Dictionary<CosmeticTab, CameraPositionInfo> _cosmeticCameras = new();
	private readonly CachedNode<ApparelAttachPoint> _hatRoot = new("Pivot/Body/HatRoot");
	private readonly CachedNode<PlayerFaceEye> _leftEye = new("Pivot/VerticalPivot/Face/LeftEye");
	private readonly CachedNode<PlayerFaceMouth> _mouth = new("Pivot/VerticalPivot/Face/Mouth");
	private readonly CachedNode<Node3D> _pivot = new("Pivot");
	private readonly CachedNode<PlayerFaceEye> _rightEye = new("Pivot/VerticalPivot/Face/RightEye");
	private readonly CachedNode<ApparelAttachPoint> _shirtRoot = new("Pivot/VerticalPivot/Face/ShirtRoot");
	private readonly MultiplexTween _tween = new();
	private StandardMaterial3D _armMaterial = new();
	private StandardMaterial3D _bodyMaterial = new();
	private TweenableFloat _fov = new();
	private bool _isCameraSetup;
	private TweenableVector3 _position = new();
	private TweenableQuaternion _rotation = new();

	private GameCoreState CoreState => _core.State(this);
	private Node3D Pivot => _pivot.Get(this);
	private Camera3D RealCamera => _camera.Get(this);

	public override void _EnterTree()
	{
		CoreState.SerializedState.SaveFile.Cosmetics.ValueChanged += OnValueChanged;
		UpdateDisplay(CoreState.SerializedState.SaveFile.Cosmetics.GetStructure());
		if (_characterCreator.GetOrNull(this) is { } creator)
		{
			creator.PreviewCosmeticChanged += OnPreviewCosmeticChanged;
			creator.TabChanged += OnTabChanged;
		}
		else
		{
			// Without a creator, the camera tab is shown. This runs before _Ready fills the camera
			// table, so here it only sets attach-point visibility.
			OnTabChanged(CosmeticTab.Camera);
		}

		// These tweenables read and write the real camera live, so each tween starts from wherever
		// the camera currently is.
		_fov = new TweenableFloat(() => RealCamera.Fov, x => RealCamera.Fov = x);
		_position = new TweenableVector3(() => RealCamera.GlobalPosition, x => RealCamera.GlobalPosition = x);
		_rotation = new TweenableQuaternion(() =>
			{
				var trans = RealCamera.GlobalTransform;
				return trans.Basis.GetRotationQuaternion();
			},
			x =>
			{
				// The existing scale is reapplied to the new basis so that changing the rotation
				// does not reset the camera's scale.
				var trans = RealCamera.GlobalTransform;
				var basis = new Basis(x);
				var scale = RealCamera.GlobalTransform.Basis.Scale;
				trans.Basis = basis.Scaled(scale);
				RealCamera.GlobalTransform = trans;
			}
		);
	}

	public override void _ExitTree()
	{
		CoreState.SerializedState.SaveFile.Cosmetics.ValueChanged -= OnValueChanged;
		if (_characterCreator.GetOrNull(this) is { } creator)
		{
			creator.PreviewCosmeticChanged -= OnPreviewCosmeticChanged;
			creator.TabChanged -= OnTabChanged;
		}
	}

	private void OnTabChanged(CosmeticTab tab)
	{
		_cameraAttachPoint.Get(this).Visible = tab == CosmeticTab.Camera;
		_binocularAttachPoint.Get(this).Visible = tab == CosmeticTab.Binoculars;
		// A tab with no recorded camera gets the default entry. When the info is not valid, the
		// camera stays put, but the visibility above still applies.
		var cameraInfo = _cosmeticCameras.GetValueOrDefault(tab);
		if (!cameraInfo.IsValid)
		{
			return;
		}

		// The first valid view is applied instantly rather than animated from the camera's
		// placement in the scene.
		if (!_isCameraSetup)
		{
			RealCamera.Fov = cameraInfo.Fov;
			RealCamera.GlobalPosition = cameraInfo.Position;
			RealCamera.Quaternion = cameraInfo.Rotation;
			_isCameraSetup = true;
		}
		else
		{
			// Clearing drops any tween still running, so a quick tab switch starts fresh from the
			// camera's current values.
			_tween.Clear();
			// The duration is in seconds, since _Process advances the tween by the frame delta.
			var time = 0.15f;
			_tween.Add(_fov.TweenTo(cameraInfo.Fov, time, Ease.QuadFastSlow));
			_tween.Add(_position.TweenTo(cameraInfo.Position, time, Ease.QuadFastSlow));
			_tween.Add(_rotation.TweenTo(cameraInfo.Rotation, time, Ease.QuadFastSlow));
		}
	}

	private void OnPreviewCosmeticChanged(ICosmeticConfig cosmeticConfig)
	{
		var current = CoreState.SerializedState.SaveFile.Cosmetics.GetStructure();
		// A null preview shows the saved cosmetics unchanged.
		if (cosmeticConfig != null)
		{
			if (cosmeticConfig is CosmeticApparel a) current = current.WithApparel(a);
			if (cosmeticConfig is CosmeticMouth m) current = current.WithMouth(m);
			if (cosmeticConfig is CosmeticEye e)
			{
				// The eye goes on the side chosen by the creator's tab, or on the left when there
				// is no creator.
				current = current.WithEye(e, _characterCreator.GetOrNull(this)?.TabLeftOrRight() ?? LeftOrRight.Left);
			}
		}

		UpdateDisplay(current);
	}

	public override void _Ready()
	{
		// Deep copies keep color changes off the shared base resource. Separate copies let body
		// and arms take different colors. If the cast fails, the field keeps its existing
		// material.
		_bodyMaterial = (_baseMaterial.GetOrLoad().Duplicate(true) as StandardMaterial3D) ?? _bodyMaterial;
		_armMaterial = (_baseMaterial.GetOrLoad().Duplicate(true) as StandardMaterial3D) ?? _armMaterial;
		PlayerController.AssignMaterial(Pivot, _bodyMaterial, _armMaterial);
		UpdateDisplay(CoreState.SerializedState.SaveFile.Cosmetics.GetStructure());

		foreach (var node in this.GetAllDescendants(false))
		{
			if (node is CosmeticCamera camera)
			{
				_cosmeticCameras[camera.Tab] = camera.PositionInfo();
				// QueueFree only deletes at the end of the frame, so the camera node is also
				// hidden for the rest of this frame.
				camera.QueueFree();
				camera.Visible = false;
			}
		}

		RealCamera.Current = true;
	}

	private void OnValueChanged(CosmeticsStructure previous, CosmeticsStructure current)
	{
		UpdateDisplay(current);
	}

	private void UpdateDisplay(CosmeticsStructure current)
	{
		_leftEye.Get(this).SetEye(current.LeftEye.ReadOrDefault());
		_rightEye.Get(this).SetEye(current.RightEye.ReadOrDefault());
		_mouth.Get(this).SetMouth(current.Mouth.ReadOrDefault());
		// Every attach point under this node is updated, including the hat, shirt, camera and
		// binocular roots.
		foreach (var node in this.GetAllDescendants(false))
		{
			if (node is ApparelAttachPoint attachPoint)
			{
				attachPoint.SetFromCosmeticsScreen(current);
			}
		}

		_bodyMaterial.AlbedoColor = current.BodyColor;
		_armMaterial.AlbedoColor = current.HandColor;
	}

	public override void _Process(double delta) => _tween.UpdateAndClearIfDone((float)delta);
}
