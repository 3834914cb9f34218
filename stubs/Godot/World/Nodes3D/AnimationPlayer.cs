// Stand-in for the Godot engine's C# API: AnimationPlayer and Animation.
namespace Godot;

public partial class AnimationMixer : Node
{
}

public partial class AnimationPlayer : AnimationMixer
{
}

public partial class Animation : Resource
{
}
