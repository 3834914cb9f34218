// Stand-in for the Godot engine's C# API: World3D, the space that 3D nodes share.
namespace Godot;

public partial class World3D : Resource
{
    public PhysicsDirectSpaceState3D DirectSpaceState { get; } = new();
}
