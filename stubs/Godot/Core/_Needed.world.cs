// Stand-in for the Godot engine's C# API: bases that the world half needs before the core half lands (owner: godot).
namespace Godot;

public partial class GodotObject
{
}

public partial class RefCounted : GodotObject
{
}
