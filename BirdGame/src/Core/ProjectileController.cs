/*
 * Moves a projectile each physics tick under a fixed downward acceleration of 12 units per second
 * squared, and frees the node once a ray cast ahead of it hits something. Setup must be called
 * first; until then _PhysicsProcess returns early.
 */
using BirdGame.Items;
using BirdGame.UI;
using Godot;
using WelteVikGodot.Core;
using WelteVikGodot.Extensions;

namespace BirdGame.Core
{
    public partial class ProjectileController : Area3D
    {
        private readonly ParentWorldOwner _parentWorldOwner = new ParentWorldOwner();

        private Projectile _projectile;
        private SphereShape3D _sphereShape = new SphereShape3D { Radius = 1f };

        public Vector3 Velocity { get; private set; }


        private WorldState State => _parentWorldOwner.State(this);


        public override void _PhysicsProcess(double delta)
        {
            if (_projectile == null)
            {
                return;
            }


            float time = (float)delta;

            GlobalPosition += Velocity * time;
            // Position moves with the previous tick's velocity before gravity is added; at a delta
            // of 0.1 the vertical speed drops by 1.2.
            Velocity += Vector3.Down * 12f * time;

            // The ray reaches one sphere radius along the direction of travel, so the radius given
            // to Setup sets how far ahead hits register.
            var collision = State.RaycastWithWorldPlayerBlockers(GlobalPosition, Velocity.Normalized() * _sphereShape.Radius, BirdGame.Core.CollisionMask.None);

            if (collision != null)
            {
                var prefab = _projectile.PrefabToSpawnOnCollision;

                QueueFree();
            }
        }


        public void Setup(Projectile projectile, Vector3 startingVelocity, float radius)
        {
            _projectile = projectile;
            Velocity = startingVelocity;

            CollisionShape3D collision = new CollisionShape3D();

            SphereShape3D shape = new SphereShape3D { Radius = radius };

            collision.Shape = shape;

            _sphereShape = shape;

            AddChild(collision);
        }
    }
}
