/*
 * Starts the child GPUParticles3D as a single one-shot burst, then frees this node, and the
 * particles under it, once the burst finishes.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class QueueFreeWhenParticlesDone : Node3D
{
	private readonly CachedNode<GpuParticles3D> _particles = new("GPUParticles3D");

	public GpuParticles3D Particles => _particles.Get(this);

	public override void _Ready()
	{
		_particles.Get(this).Emitting = true;
		_particles.Get(this).OneShot = true;
		_particles.Get(this).Finished += QueueFree;
	}
}
