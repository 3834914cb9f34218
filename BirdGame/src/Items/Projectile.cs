/*
 * Thrown object: gives starting speed and an optional collision scene.
 */
using WelteVikGodot.Core;
using Godot;

namespace BirdGame.Items;

public abstract class Projectile
{
    public CachedPackedScene<Node3D> PrefabToSpawnOnCollision { get; protected init; }
    public abstract float StartingSpeed();
}
