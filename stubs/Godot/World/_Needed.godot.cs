// Stand-in for the Godot engine's C# API: Node3D's property names that the game uses (from godot: fold in and delete).
namespace Godot;

public partial class Node3D
{
    public new partial class PropertyName : Node.PropertyName
    {
        public static readonly StringName Position = "position";
        public static readonly StringName Rotation = "rotation";
        public static readonly StringName Scale = "scale";
        public static readonly StringName GlobalPosition = "global_position";
        public static readonly StringName GlobalRotation = "global_rotation";
        public static readonly StringName GlobalBasis = "global_basis";
        public static readonly StringName Basis = "basis";
        public static readonly StringName Visible = "visible";
    }
}
