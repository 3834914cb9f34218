// Stand-in for the Godot engine's C# API: World3D, the space that 3D nodes share.
namespace Godot;

public partial class World3D : Resource
{
    private readonly Rid _space = Rid.Make();

    public PhysicsDirectSpaceState3D DirectSpaceState { get; } = new();

    public Environment Environment { get; set; }

    public Rid Space => _space;
}
