/*
 * A seed decal placed in the world pops in, lives for GameConstants.SeedLifetime seconds, then
 * shrinks and frees itself. Setup must be called after instantiation to set the lifetime, textures
 * and bird hangout. Without it, _lifetime stays 0 and the outro starts on the first frame. While
 * the hangout exists, it is registered with the bird AI client and fed good smell every frame.
 * Freeing the node runs _ExitTree, which unregisters it.
 */
using BirdGame.Birds;
using BirdGame.Core;
using BirdGameData.Core;
using ExTween;
using ExTween.Tweens;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;
using WelteVikGodot.Tweenables;

namespace BirdGame.Items;

public partial class BirdSeedDecal : Node3D
{
    private readonly CachedNode<HangoutArea> _hangoutArea = new("HangoutArea");
    private readonly ParentWorldOwner _parentWorld = new();
    private readonly SequenceTween _tween = new();

    private readonly ParentCore _parentCore = new();
    private float _lifetime;
    private Hangout _hangout;
    private bool _outroStarted;
    private SeedType _seedType;
    private GameCoreState CoreState => _parentCore.State(this);
    public int DecalId { get; private set; }
    public Vector3 ReverseNormal { get; private set; }

    private WorldState State => _parentWorld.State(this);
    /// <summary>
    /// Gives 0 while no seed type has been set.
    /// </summary>
    public uint SeedTypeId => _seedType?.Uid() ?? 0;
    public int PlayerId { get; private set; }

    public override void _EnterTree()
    {
    }

    public override void _ExitTree()
    {
        if (_hangout != null)
        {
            _hangout.ClearSampleFunction();
            State.BirdAiClient.RemoveHangout(_hangout.Id);
        }
    }

    public override void _Ready()
    {
        Intro();
    }


    public override void _Process(double delta)
    {
        // The hangout stays null if MakeHangout bailed out, so that case skips smell and cleanup.
        if (_hangout != null)
        {
            // Scaling by delta*60 makes the amount per second match one unit per frame at 60 fps.
            _hangout.ApplyGoodSmell((float)delta * 60);
        }

        _tween.UpdateAndClearIfDone((float)delta);
        _lifetime -= (float)delta;
        // _outroStarted keeps the outro from being queued more than once.
        if (_lifetime < 0 && !_outroStarted)
        {
            _outroStarted = true;
            Outro();
        }
    }

    private void Intro()
    {
        var scaleTween = this.TweenableScale();
        var intro = 1.2f;
        // Resets the scale to 1, overshoots to 1.2 over 0.1 s, then settles back to 1 over 0.25 s.
        _tween
            .Add(scaleTween.CallbackSetTo(Vector3.One))
            .Add(scaleTween.TweenTo(new Vector3(intro, intro, intro), 0.1f, Ease.QuadFastSlow))
            .Add(scaleTween.TweenTo(new Vector3(1, 1, 1), 0.25f, Ease.QuadSlowFast))
            ;
    }

    private void Outro()
    {
        var scaleTween = this.TweenableScale();
        var outro = 0.01f;
        // These steps are appended to the same sequence, so they play after any unfinished intro.
        // QueueFree runs only once the scale reaches 0.01.
        _tween
            .Add(scaleTween.TweenTo(new Vector3(outro, outro, outro), 0.15f, Ease.QuadFastSlow))
            .Add(new CallbackTween(QueueFree))
            ;
    }


    public void Setup(int playerId, int decalId, Vector3 reverseNormal, SeedType seedType)
    {
        PlayerId = playerId;
        DecalId = decalId;
        ReverseNormal = reverseNormal;
        _lifetime = GameConstants.SeedLifetime;
        _seedType = seedType;
        var particles = this.FindInDescendants<GpuParticles3D>();
        seedType.ApplyParticleTextureToEmitter(particles);
        particles?.Restart();
        var sprite = this.FindInDescendants<Sprite3D>();
        if (sprite != null)
        {
            sprite.Texture = seedType.DecalTexture;
        }

        MakeHangout(seedType, playerId);
    }

    private void MakeHangout(SeedType seedType, int playerId)
    {
        var hangout = new SeedHangout(
            GameConstants.GenerateHangoutIdFromNodePath(this),
            GlobalPosition,
            seedType.PerchDescriptor(),
            BirdHangoutAnimation.Perch,
            1,
            playerId);
        // Without a collider sample function, no hangout is registered, and birds never see this
        // decal.
        var sampleFunctionForTopOfCollider = GameConstants.GetSampleFunctionForTopOfCollider(_hangoutArea.Get(this).FirstShapeNode());
        if (sampleFunctionForTopOfCollider == null)
        {
            return;
        }
        hangout.SetSampleFunction(sampleFunctionForTopOfCollider);
        _hangoutArea.Get(this).SetHangout(hangout);
        // An initial burst of smell, before the per-frame amounts from _Process.
        hangout.ApplyGoodSmell(5);
        _hangout = hangout;
        State.BirdAiClient.AddHangout(_hangout);
    }
}
