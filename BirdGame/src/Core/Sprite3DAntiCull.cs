using Godot;

namespace BirdGame.Core;

public partial class Sprite3DAntiCull : Sprite3D
{
}
