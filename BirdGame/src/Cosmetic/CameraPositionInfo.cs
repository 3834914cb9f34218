/*
 * A plain camera pose with field of view; a default instance has IsValid false.
 */
using Godot;

namespace BirdGame.Cosmetic;

public struct CameraPositionInfo
{
	public Vector3 Position;
	public Quaternion Rotation;
	public float Fov;
	public bool IsValid;
}
