// Stand-in for the Godot engine's C# API: World3D.
namespace Godot;

public partial class World3D : Resource
{
}
