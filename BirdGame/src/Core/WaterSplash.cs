/*
 * Plays one splash, an entry or exit sound plus particles, then frees itself once the sound and
 * the particles have both reported finished.
 */
using Godot;
using WelteVikGodot.Core;


namespace BirdGame.Core;
public partial class WaterSplash : Node3D
{
    private readonly CachedNode<GpuParticles3D> _particles = new("SplashParticles");
    private readonly CachedNode<RandomizedSound3D> _inSound = new("InSound");
    private readonly CachedNode<RandomizedSound3D> _outSound = new("OutSound");
    /// <summary>
    /// Set this before the node is added to the tree, because _Ready reads it once to pick which
    /// sound plays.
    /// </summary>
    public bool IsEnter { get; set; } = false;

    private bool _particlesAreDone = false;
    private bool _soundIsDone = false;

    public override void _EnterTree()
    {
        _particles.Get(this).Emitting = true;
        _particles.Get(this).Finished += MarkParticlesDone;
        _inSound.Get(this).Finished += MarkSoundDone;
        _outSound.Get(this).Finished += MarkSoundDone;
    }
    public override void _Ready()
    {
        if (IsEnter)
        {
            _inSound.Get(this).PlayRandom();
        }
        else
        {
            _outSound.Get(this).PlayRandom();
        }
    }

    public override void _Process(double delta)
    {
        // Freeing waits for both flags, so a splash whose sound or particles never finish is never
        // freed.
        if (_soundIsDone && _particlesAreDone)
            QueueFree();
    }



    private void MarkSoundDone() => _soundIsDone = true;
    private void MarkParticlesDone() => _particlesAreDone = true;
	
}
