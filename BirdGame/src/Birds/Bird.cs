#nullable enable

using System;
using System.Collections.Generic;
using BirdGame.UI;
using Godot;
using WelteVikCore.Core;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using WelteVikGodot.Core;

namespace BirdGame.Birds;

public partial class Bird : Node3D, IBird
{
   public event Action<Hangout>? GainedHangout;
   public event Action<Hangout>? LostHangout;

   private readonly CachedNode<AudioStreamPlayer3D> _birdCallPlayer = new("BirdCall");
   private readonly List<DelayedAction> _delayedActions = [];
   private readonly CachedNode<Area3D> _detectArea = new("DetectArea");
   private readonly CachedNode<CollisionShape3D> _detectAreaShape = new("DetectArea/Shape");
   private readonly CachedNode<AudioStreamPlayer3D> _flyContinuousSound = new("FlyContinuous");
   private readonly CachedNode<AudioStreamPlayer3D> _flyStartSound = new("FlyStart");
   private readonly HashSet<HangoutArea> _gainedHangouts = [];
   private readonly ParentWorldOwner _parentWorldOwner = new();
   private readonly CachedNode<AudioStreamPlayer3D> _peckSoundPlayer = new("PeckSound");
   private readonly CachedNode<AudioStreamPlayer3D> _shinyLoop = new("ShinyLoop");

   private readonly CachedNode<GpuParticles3D> _shinySparkles = new("ShinySparkles");
   private readonly CachedPackedScene<TweetIndicator3D> _tweetIndicatorPrefab = new("res://Scenes/UI/TweetIndicator3D.tscn");
   private readonly CachedNode<BirdVisuals> _visuals = new("Billboard/BirdVisuals");
   private AttachPointHangout? _attachedPoint;

   private ClampedFloat _flapVolume = new(0f, 1f);
   private float _missingActionTimer;
   private Vector3 _previousPosition;
   private TweetIndicator3D? _tweetIndicator;

   private BirdAction? _underlyingCurrentAction;

   private bool _underlyingIsShiny;
   private bool _wasFlying;
   public BirdSpecies Resource { get; private set; } = new();
   public int? BirdId { get; private set; }
   private WorldState State => _parentWorldOwner.State(this);
   /// <summary>
   /// A bird with no action counts as able to think.
   /// </summary>
   public bool IsAbleToThink => CurrentAction?.IsAbleToThink() ?? true;

   public SpawnStatusEnum SpawnStatus { get; private set; } = SpawnStatusEnum.JustSpawned;

   // There are usually multiple setters of this, AbstractBirdAction, for example, sets brand new actions
   // (such as NestActionWantToFly) which set most of their parameters in the constructor. You can also
   // feed it an action instance (such as FreeFormActionFly) by code or by command.
   public BirdAction? CurrentAction
   {
      get => _underlyingCurrentAction;
      set
      {
         // Assigning while migrating is only logged, never refused; actions that can run while
         // migrating skip the log. A null action never counts as an exception.
         var validException = false;
         if (value != null && value.CanRunWhileMigrating())
         {
            validException = true;
         }

         if (IsMigrating && !validException)
         {
            // This will be hard to debug locally because multiplayer overwrites local actions pretty fast, but a
            // bird went from taking an action while migrating (the Idle command from the case at the moment)
            // to this!
            LocalClient.Error($"{Name} was assigned a new action {value} even though it's currently migrating");
         }

         // The old action gets OnReplace even when the same instance is assigned again.
         _underlyingCurrentAction?.OnReplace();
         _underlyingCurrentAction = value;

         // The bird AI is notified before OnStart runs on the new action, and a null value is
         // passed along too.
         State.BirdAiClient.InvokeBirdStartedAction(this, value);
         value?.OnStart();
         // The first assignment moves JustSpawned to IsRunningFirstCommand and the second moves it
         // to Normal. Migrating overrides either step, and nothing shown moves it back out of
         // IsMigrating.
         if (SpawnStatus == SpawnStatusEnum.JustSpawned)
         {
            SpawnStatus = SpawnStatusEnum.IsRunningFirstCommand;
         }
         else if (SpawnStatus == SpawnStatusEnum.IsRunningFirstCommand)
         {
            // clear the just-spawned assignment flow by regular command execution from the server
            SpawnStatus = SpawnStatusEnum.Normal;
         }

         if (IsMigrating)
         {
            SpawnStatus = SpawnStatusEnum.IsMigrating;
         }
      }
   }

   private Area3D DetectArea => _detectArea.Get(this);
   public bool IsMigrating { get; set; }
   public bool IsFlying => CurrentAction?.IsFlying() ?? false;
   public BirdVisuals Visuals => _visuals.Get(this);

   public bool IsShiny
   {
      get => _underlyingIsShiny;
      set
      {
         _underlyingIsShiny = value;
         OnShinyChanged(value);
      }
   }

   public BirdInstanceId InstanceId { get; private set; }

   private void OnShinyChanged(bool isShiny)
   {
      _shinySparkles.Get(this).Emitting = isShiny;
      _shinyLoop.Get(this).Autoplay = isShiny;

      // When the loadout change happens before the bird is in the scene, we're in _EnterTree, which calls this
      // method. Because of this, the _Visuals field is not set to its value from the scene. Because of this, we
      // need to call on the change to happen after the bird is in the scene, that's why we do it deferred here.
      CallDeferred(MethodName.UpdateVisualsWithShiny, isShiny);
   }

   private void UpdateVisualsWithShiny(bool isShiny)
   {
      Visuals.SetShiny(isShiny);
   }

   public void LoadFromResource(BirdSpecies config)
   {
      Resource = config;
      var visualsParent = Visuals.GetParent();

      Visuals.QueueFree(); // Hack to prevent duplicate visuals when changing loadout in the simulator
      var originalName = Visuals.Name;

      var newVisuals = BirdVisuals.Instantiate(config);
      // The old visuals node is detached now and freed later, while the new one is added deferred.
      // Until then Visuals resolves through the cache, which may still point to the freed node.
      visualsParent.RemoveChild(Visuals);
      visualsParent.CallDeferred(Node.MethodName.AddChild, newVisuals);
      // The name is set deferred so it only applies once the new node sits at the old path that
      // the cached lookup uses.
      newVisuals.SetDeferred(Node.PropertyName.Name, originalName);

      // The detect sphere radius equals the species' ViewDistance, so hangouts are gained within
      // that range.
      _detectAreaShape.Get(this).Shape = new SphereShape3D { Radius = config.ViewDistance };
      _flyContinuousSound.Get(this).Stream = Resource.FlapSound;
   }

   public override void _Ready()
   {
      // Only the authority monitors the area, so hangout events fire on one peer only.
      if (this.IsMultiplayerAuthoritySafe())
      {
         DetectArea.Monitoring = true;
         DetectArea.AreaEntered += OnAreaEntered;
         DetectArea.AreaExited += OnAreaExited;
      }

      _tweetIndicator = _tweetIndicatorPrefab.LoadAndInstantiate();
      Visuals.HeadSprite.AddChild(_tweetIndicator);
      _tweetIndicator.Position = new Vector3(0, 1, 0);
   }

   private void OnAreaEntered(Area3D area)
   {
      // I don't know why inheritance doesn't work here but at least with this hack it works
      if (area is HangoutArea hangoutArea && hangoutArea.Hangout != null &&
          hangoutArea.Hangout.IsCompatibleWithBird(Resource, true))
      {
         GainedHangout?.Invoke(hangoutArea.Hangout);
         // A hangout is added to the set only if it was compatible on entry, so exit events fire
         // only for those. Entries are never removed.
         _gainedHangouts.Add(hangoutArea);
      }
   }

   private void OnAreaExited(Area3D area)
   {
      // I don't know why inheritance doesn't work here but at least with this hack it works
      if (area is HangoutArea hangoutArea && hangoutArea.Hangout != null && _gainedHangouts.Contains(hangoutArea))
      {
         LostHangout?.Invoke(hangoutArea.Hangout);
      }
   }

   public override void _EnterTree()
   {
      // kind of a multiplayer hack, I don't understand this, but I was getting weird sync errors in the multiplayer
      SetMultiplayerAuthority(1);
   }

   public override void _ExitTree()
   {
   }

   // ReSharper disable once UnusedMember.Local
   public override void _PhysicsProcess(double delta)
   {
      if (CurrentAction == null)
      {
         // The timer resets whenever the bird has an action, so only one continuous gap counts
         // towards the limits below.
         _missingActionTimer += (float)delta;
         if (_missingActionTimer > 1.0f)
         {
            LocalClient.Error($"{Name} has no action, it's been {_missingActionTimer:F1} seconds!");
            // Errors are logged every physics frame once the action has been missing for over 1
            // second; after 5 seconds the bird is deleted.
            if (_missingActionTimer > 5.0f)
            {
               LocalClient.Error($"Giving up, deleting {Name} locally");
               if (BirdId.HasValue)
               {
                  State.BirdAiClient.DeleteBird(BirdId.Value);  // Will delete it across clients
               }
               else
               {
                  // Without an id the bird was never registered with the bird AI, so it can only
                  // be freed on this client.
                  QueueFree();
               }
            }
         }
      }
      else
      {
         _missingActionTimer = 0f;
      }

      // A debug BirdAiSpeed of 2 runs the action at double time; the flap fade below still uses
      // real time.
      CurrentAction?.Update((float)delta * State.Debug.BirdAiSpeed);

      if (_attachedPoint != null)
      {
         // While attached, the action's own movement is overwritten each frame, so the bird
         // follows the attach point.
         GlobalPosition = _attachedPoint.WorldPosition;
      }

      if (ShouldFaceInMovingDirection())
      {
         // This is the previous position minus the current one, which points opposite to the
         // motion. SetDirection receives the angle of that reversed vector.
         var movement = _previousPosition - GlobalPosition;
         // Moves shorter than 0.01 units per physics frame keep the last direction.
         if (movement.Length() > 0.01f) // Ugly hardcoded too big to prevent jitter threshold
         {
            var angle = new Vector2(movement.X, movement.Z).Angle();
            Visuals.SetDirection(new BirdDirection(angle, 0, 0));
         }
      }

      _previousPosition = GlobalPosition;
   }

   public override void _Process(double delta)
   {
      // The volume rises over 1 second of flight and falls twice as fast, so a full volume of 1
      // fades out in 0.5 seconds. ClampedFloat keeps it within 0 to 1.
      if (IsFlying)
      {
         _flapVolume += (float)delta;
      }
      else
      {
         _flapVolume -= (float)delta * 2.0f;
      }

      // The sound stops only at zero volume, so it keeps playing quietly while it fades.
      if ((float)_flapVolume <= 0.0f)
      {
         _flyContinuousSound.Get(this).Stop();
      }
      else
      {
         _flyContinuousSound.Get(this).VolumeLinear = (float)_flapVolume;
         if (!_flyContinuousSound.Get(this).IsPlaying())
         {
            _flyContinuousSound.Get(this).Play();
         }
      }

      Visuals.ShouldFaceMovementDirection = ShouldFaceInMovingDirection();

      HandleDelayedActions(delta);

      _wasFlying = IsFlying;
   }

   private void HandleDelayedActions(double delta)
   {
      // Actions that finish are executed during the loop but removed only afterwards. A tweet
      // callback that added a new delayed action here would change the list mid-enumeration and
      // throw.
      foreach (var delayedAction in _delayedActions)
      {
         delayedAction.Tick((float)delta);
         if (delayedAction.IsDone())
         {
            delayedAction.Execute();
         }
      }

      // Removes every action that is done, including ones that were already done before this
      // frame's tick.
      _delayedActions.RemoveAll(a => a.IsDone());
   }

   public void Tweet(NoiseBasedRng random)
   {
      var player = _birdCallPlayer.Get(this);
      // A tweet that comes while the bird is already calling is dropped rather than queued.
      if (!player.IsPlaying())
      {
         player.Stream = Resource.GetTweet(random);
         player.Play();
      }
   }

   public void AnimateIdleAndSetDirection(BirdDirection birdDirection)
   {
      Visuals.AnimateIdle(false);
      Visuals.SetDirection(birdDirection);
   }

   public void SetDirectionWithoutChangingAnimation(BirdDirection birdDirection)
   {
      Visuals.SetDirection(birdDirection);
   }

   public void AttachTo(AttachPointHangout attachPoint)
   {
      _attachedPoint = attachPoint;
   }

   public void DetachFromAttachPointIfApplicable()
   {
      _attachedPoint = null;
   }

   public bool ShouldFaceInMovingDirection()
   {
      if (CurrentAction != null)
      {
         return CurrentAction.ShouldFaceMovementDirection();
      }

      return IsFlying; // falls back to _isFlying for shutdown glide
   }

   // ReSharper disable once UnusedMember.Global
   public void SetId(int id)
   {
      if (State.Debug.LogBirdClient)
      {
         LocalClient.Print($"Spawned [{id}] {Name}");
      }

      BirdId = id;
      // Registration with the bird AI happens before InstanceId is set, so it must not read
      // InstanceId during this call.
      State.BirdAiClient.RegisterBird(id, this);

      InstanceId = new BirdInstanceId(State.WorldSessionId, id);
   }

   public void TweetWithDelay(NoiseBasedRng random, float delay)
   {
      // The random generator is captured and used only when the delay runs out.
      _delayedActions.Add(new DelayedAction(delay, () => { Tweet(random); }));
   }

   // ReSharper disable once UnusedMember.Global
   public void PlayPeckSound()
   {
      var player = _peckSoundPlayer.Get(this);
      // Allows up to 10 overlapping pecks on one player.
      player.MaxPolyphony = 10;
      player.Stream = Resource.PeckSound;
      player.PitchScale = 1.0f;
      player.Play();
   }

   public bool IsTweeting()
   {
      var player = _birdCallPlayer.Get(this);
      return player.IsPlaying();
   }

   public enum SpawnStatusEnum
   {
      JustSpawned,
      IsRunningFirstCommand,
      Normal,
      IsMigrating
   }
}
