// Replaces the studio framework: vector helpers of the WelteVikGodot.Extensions namespace.
using Godot;

namespace WelteVikGodot.Extensions;

public static partial class VectorExtensions
{
    /// <summary>The horizontal part of a 3D vector: (x, z).</summary>
    public static Vector2 ToGroundPlaneVector(this Vector3 vector) => new(vector.X, vector.Z);
}
