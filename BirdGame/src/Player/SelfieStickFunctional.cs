/*
 * Lets other code reach the selfie stick's camera locator node and show or hide its camera root,
 * both found by child name through cached lookups.
 */
using BirdGame.Core;
using BirdGame.Items;
using BirdGameData.Core;
using Godot;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.Player;

public partial class SelfieStickFunctional : Node3D
{
	public Node3D CameraLocator => _cameraLocator.Get(this);
	private readonly CachedNode<Node3D> _cameraLocator = new("CameraLocator");
	private readonly CachedNode<Node3D> _cameraRoot = new("CameraRoot");

	public void SetCameraVisibility(bool shouldCameraBeVisible)
	{
		_cameraRoot.Get(this).Visible = shouldCameraBeVisible;
	}
}
