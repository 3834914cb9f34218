// Stand-in for the GodotSteam bindings: the names of the Steam singleton's methods.
using Godot;

namespace GodotSteam;

public static partial class Methods
{
    public static readonly StringName SteamInit = "steamInit";
}
