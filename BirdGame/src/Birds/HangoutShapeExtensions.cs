/*
 * Lets callers get a node's hangout id, or a random-point sampler over its collision shape, by
 * calling the method on the node; each method passes the node unchanged to the GameConstants
 * method of the same name.
 */
using System;
using BirdGame.Core;
using Godot;
using WelteVikCore.Core;

namespace BirdGame.Birds;

/// <summary>
/// The hangout helpers of GameConstants, called on the node they read.
/// </summary>
public static class HangoutShapeExtensions
{
    public static uint GenerateHangoutIdFromNodePath(this Node3D node) =>
        GameConstants.GenerateHangoutIdFromNodePath(node);

    /// <summary>
    /// The node may be null and the returned sampler may be null, so callers must check for a
    /// missing sampler before drawing points from it.
    /// </summary>
    public static Func<NoiseBasedRng, Vector3>? GetSampleFunctionForTopOfCollider(this CollisionShape3D? node) =>
        GameConstants.GetSampleFunctionForTopOfCollider(node);

    public static Func<NoiseBasedRng, Vector3>? GetSampleFunctionWithinCollider(this CollisionShape3D? node) =>
        GameConstants.GetSampleFunctionWithinCollider(node);

    public static Func<NoiseBasedRng, Vector3>? GetSampleFunctionForSideOfCollider(this CollisionShape3D? node) =>
        GameConstants.GetSampleFunctionForSideOfCollider(node);
}
