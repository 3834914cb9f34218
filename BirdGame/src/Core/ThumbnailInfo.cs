/*
 * Pairs an id with a factory that builds a thumbnail Node3D.
 */
using Godot;
using System;

namespace BirdGame.Core;

public readonly record struct ThumbnailInfo(Func<Action<Vector3>, Node3D> CreateFunction, string Id);
