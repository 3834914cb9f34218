/*
 * Camera3D tied to an exported cosmetic tab; PositionInfo snapshots its global position, its
 * rotation as a quaternion and its field of view, marked valid.
 */
using Godot;
using BirdGame.Cosmetic;
using BirdGame.UI;
using BirdGameData.Core;

namespace BirdGame.Cosmetic;

public partial class CosmeticCamera : Camera3D
{
    [Export] private CosmeticTab _cosmeticTab; public CosmeticTab Tab { get => _cosmeticTab;  }

    public CameraPositionInfo PositionInfo()
    {
        return new CameraPositionInfo()
        {
            Position = GlobalPosition,
            Rotation = GlobalTransform.Basis.GetRotationQuaternion(),
            Fov = Fov,
            IsValid = true,
        };
    }
}
