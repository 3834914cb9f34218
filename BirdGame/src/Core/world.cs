/*
 * Runs one game session as a Godot node. It starts the session as host or client, over a Steam
 * lobby or a local ENet connection, loads the level scene, and spawns players, birds, seed decals,
 * particles and sounds. It relays bird and world command packets between peers by RPC. _Ready
 * subscribes to game-state and multiplayer events and appends their removal to _onDestroy, and
 * SetupAsHost adds host-only subscriptions the same way; _ExitTree leaves the lobby, closes the
 * peer and runs those removals. Each frame advances the biome ambience fades, nearby interval
 * sounds, the host's bird AI and the buffered command queue, and each physics tick exchanges Steam
 * heartbeats and pings. The host brings each newly joined peer up to date in
 * HostInitializeNewPeer, and photo development is checked against the level's guidebook
 * achievements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BirdGame;
using BirdGame.BirdAi;
using BirdGame.Birds;
using BirdGame.Items;
using BirdGame.Objects;
using BirdGame.Player;
using BirdGame.UI;
using ExTween;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using WelteVikCore.ArgumentParsing;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot;
using WelteVikGodot.Configuration;
using WelteVikGodot.Core;
using BirdGameData.Serialization;
using BirdGameData.Core;
using BirdGameData.Telemetry;

namespace BirdGame.Core;

public partial class World : Node3D
{
    private readonly ParentWorldOwner _worldOwner = new();
    private readonly ParentCore _core = new();
    
    /// <summary>
    /// Neither property stores the state: every read asks its owner object for the state belonging
    /// to this node.
    /// </summary>
    private WorldState State => _worldOwner.State(this);
    private GameCoreState CoreState => _core.State(this);
    
    
    /// <summary>
    /// Textures in this list are skipped by SetupCullList, so meshes and sprites using them keep
    /// their visibility range and are not limited to the detail distance.
    /// </summary>
    [Export] private Texture[] _neverCullList = [];
    
    /// <summary>
    /// Instantiated by HostSpawnPlayer once per joining peer; when it is unset the host logs an
    /// error and no player is spawned.
    /// </summary>
    [Export] private PackedScene _playerScene;
    
    /// <summary>
    /// Shared by the local ENet server and client paths. The Steam host peer is kept separately in
    /// _hostPeer so HostSpawnPlayer can query it for a joining peer's Steam ID and _ExitTree can
    /// dispose it.
    /// </summary>
    private ENetMultiplayerPeer _eNetPeer = new();
    private MultiplayerPeer _hostPeer;
    
    /// <summary>
    /// Set only at the end of LoadLevel; until then _Process does not update the host's bird AI.
    /// </summary>
    private bool _hasLoadedLevel;
    
    private PlayerController _localPlayer;
    private SpectateCamera _spectateCamera;
    
    /// <summary>
    /// Queue of ambience crossfades: each biome change appends one tween, and _Process advances the
    /// queue and clears it when it finishes.
    /// </summary>
    private readonly SequenceTween _biomeSoundTween = new();
    /// <summary>
    /// Holds one looping ambient player per biome entered so far; entries are never removed, only
    /// faded to zero volume.
    /// </summary>
    private readonly Dictionary<BiomeEnum, AudioStreamPlayer> _biomeAmbientSoundPlayers = new();

    private CachedPackedScene<BirdGame.Items.BirdSeedDecal> _seedDecalScene = new("res://Scenes/Player/SeedDecal.tscn");
    
    /// <summary>
    /// Tracks heartbeats from other lobby members: StartAsSteamJoiner registers them,
    /// HandleHeartbeat feeds incoming heartbeats, and RpcDeletePlayer drops departing players.
    /// </summary>
    public readonly HeartbeatMonitor HeartbeatMonitor = new();
    /// <summary>
    /// Seconds left before the next heartbeat and ping round; SendHeartbeatIfReady resets it to 1
    /// after each send.
    /// </summary>
    private float _heartbeatCooldown;
    /// <summary>
    /// Id and start time of the latest ping round; only a pong carrying this Id is turned into a
    /// ping time.
    /// </summary>
    private LocalPingInfo _currentPing;

    /// <summary>
    /// Ten fixed 3D players created in _Ready and handed out in turn by
    /// PlayAudioWithNextPooledPlayer.
    /// </summary>
    private List<AudioStreamPlayer3D> _soundPlayerPool = new();
    private int _soundPlayerPoolIndex;
    /// <summary>
    /// Used both as the MaxDistance of the pooled players and as the hearing radius in
    /// HandlePooledSoundPlayers, where it is squared to 625.
    /// </summary>
    private const int PooledSoundPlayerDistance = 25;
    /// <summary>
    /// Interval emitters registered through the state's request event; each is polled every frame
    /// only while it is within hearing range.
    /// </summary>
    private readonly List<SoundIntervalPlayer> _pooledIntervalSoundPlayers = new();

    /// <summary>
    /// Collects unsubscribe actions: _Ready appends one, SetupAsHost appends a second on the host,
    /// and _ExitTree invokes them all.
    /// </summary>
    private Action _onDestroy;

    /// <summary>
    /// Index of the next spawn point. It is advanced on every peer through the
    /// IncrementSpawnPointIndex RPC, so all peers hold the same value.
    /// </summary>
    private int _playerSpawnPointIndex;
    private readonly List<PlayerSpawnPoint> _playerSpawnPoints = new();
    
    private readonly CachedNode<AudioStreamPlayer> _biomeUnlockedSound = new("UnlockSound");
    private readonly CachedNode<AudioStreamPlayer> _shinyAlertSound = new("ShinyAlert");
    private readonly CachedNode<AudioStreamPlayer> _playerLoginSound = new("PlayerLogin");
    private readonly CachedNode<AudioStreamPlayer> _playerLogoutSound = new("PlayerLogout");
    private readonly CachedNode<AudioStreamPlayer> _errorSound = new("Error");
    private readonly CachedPackedScene<ProjectileController> _projectilePrefab = new("res://Scenes/Player/SeedProjectile.tscn");

    private readonly CachedPackedScene<AudioStreamPlayer3D> _oneOffSoundPlayerPrefab = new("res://Scenes/Player/OneOffSoundPlayer.tscn");
    private readonly CachedPackedScene<AudioStreamPlayer3D> _oneOffSoundPlayerDistortedPrefab = new("res://Scenes/Player/OneOffSoundPlayerDistorted.tscn");

    private readonly CachedPackedScene<Bird> _birdScene = new("res://Scenes/Bird.tscn");
    private readonly CachedPackedScene<QueueFreeWhenParticlesDone> _despawnParticle = new("res://Scenes/Particles/DespawnParticles.tscn");
    private readonly CachedPackedScene<TimeLimitedStinkArea> _timeLimitedStinkAreaPrefab = new("res://Scenes/Player/TimeLimitedSmellArea.tscn");
    private readonly CachedPackedScene<SpectateCamera> _spectateCameraPrefab = new("res://Scenes/SpectateCamera.tscn");
    
    /// <summary>
    /// Root of the loaded level; it is null until LoadLevel's callback runs, so every user checks
    /// it first.
    /// </summary>
    private LevelFunctional _levelInstanceRoot;

    /// <summary>
    /// RpcReceiveBufferedCommand fills this queue and _Process polls it once per frame.
    /// </summary>
    private readonly CommandBuffer _commandBuffer = new();

    /// <summary>
    /// Paired with the removal in _ExitTree; every debug command that runs from now on is reported
    /// as a cheat in telemetry.
    /// </summary>
    public override void _EnterTree()
    {
        State.Debug.CommandRan += OnDebugValueChanged;
    }

    /// <summary>
    /// Both scrim flags are removed here, so a world torn down while loading or while waiting for
    /// heartbeats leaves no loading scrim behind.
    /// </summary>
    public override void _ExitTree()
    {
        
        LocalClient.Print("-- EXITING WORLD --");
        CoreState.Voice.ClearDebugInformation();
        CoreState.LoadingStatus.RemoveLoadingScrimFlag("gameplay_loading");
        CoreState.LoadingStatus.RemoveLoadingScrimFlag("waiting_for_heartbeats_from_all_players");
        
        // The lobby id is cleared after leaving, so SendHeartbeatIfReady, which returns early on
        // null, stops sending heartbeats.
        if (CoreState.CurrentSteamLobbyId != null)
        {
            SteamWrapper.Instance.LeaveLobby((ulong)CoreState.CurrentSteamLobbyId!);
            CoreState.CurrentSteamLobbyId = null;
        }
        // The peer is closed and detached from Multiplayer before the event handlers are removed
        // by _onDestroy.
        CloseMultiplayerPeer();
        
        State.Debug.CommandRan -= OnDebugValueChanged;
        _onDestroy?.Invoke();

        // The Steam host peer is disposed last, after CloseMultiplayerPeer has already detached it
        // from Multiplayer.
        _hostPeer?.Dispose();
    }

    private void OnDebugValueChanged(string command, PositionalArgumentList args)
    {
        // The command name and its arguments are forwarded unchanged as a cheat-used telemetry
        // event.
        CoreState.Telemetry.Send(new TelemetryEventCheatUsed(command, args));
    }

    public override void _Ready()
    {
        // Lets other code draw spawn points from the same rotating list the host uses; each draw
        // advances the shared index on all peers by RPC.
        State.LocalPlayerState.PlayerSpawnPointProvider.SetProvider(GetNextSpawnPoint);
        State.LocalPlayerState.BiomeChanged += OnBiomeChanged;
        
        // Every subscription in this method has a matching removal in the lambda appended to
        // _onDestroy below. A new handler needs both lines, or it stays attached to the state
        // after the world exits.
        State.Host.SendMessageRequested += OnSendMessage;
        State.Host.SendBufferedCommandRequested += OnSendBufferedCommand;
        State.Host.ArbitraryActionRequested += OnArbitraryAction;
        State.Host.LeaveRequested += OnLeaveRequested;
        
        State.OnPhotosDeveloped += OnPhotosDeveloped;
        SteamWrapper.Instance.CreatedLobby += OnCreatedLobby;
        Multiplayer.ServerDisconnected += ClientOnServerDisconnect;
        Multiplayer.ConnectionFailed += OnConnectionFailed;
        
        State.Debug.Spectator.TargetSet += OnSpectate;
        
        // These bird client events are handled on every peer, the host included; host-only bird
        // events are wired in SetupAsHost.
        State.BirdAiClient.ClientSpawnBirdRequested += ClientSpawnBird;
        State.BirdAiClient.ClientCommandPacketRequested += ClientSendWorldCommandPacketToHost;
        State.BirdAiClient.SpawnOneOffSoundPlayerRequested += ClientSpawnOneOffSoundPlayer;
        State.BirdAiClient.SpawnPlayerParticlesRequested += ClientSpawnPlayerParticles;
        
        State.SpawnNodeRequested += SpawnNode;
        State.RequestAddPooled3DSoundPlayer += AddPooled3DSoundPlayer;
        State.OnPhotosDeveloped += HandleGuidebookAchievements;
        State.Progression.BiomeUnlocked += OnBiomeUnlocked;
        State.BirdAiClient.BirdStartedAction += OnBirdStartedAction;
        
        State.TextChat.ChatMessageSendRequested += SendChatMessageFromThisClient;
        
        // Only a DetailDistance change does anything; see OnSettingChanged.
        CoreState.SerializedState.Settings.ValueChanged += OnSettingChanged;

        // These handlers only log. The host also attaches HostSpawnPlayer and HostDeletePlayer to
        // the same events in SetupAsHost.
        Multiplayer.PeerConnected += OnPeerConnected;
        Multiplayer.PeerDisconnected += OnPeerDisconnected;
        
        State.PlayerList.RemovedPlayer += OnPlayerRemoved;
        
        State.PlayErrorSoundRequested += PlayErrorSound;
        
        _onDestroy += () =>
        {
            State.LocalPlayerState.BiomeChanged -= OnBiomeChanged;
            
            State.Host.SendMessageRequested -= OnSendMessage;
            State.Host.SendBufferedCommandRequested -= OnSendBufferedCommand;
            State.Host.ArbitraryActionRequested -= OnArbitraryAction;
            State.Host.LeaveRequested -= OnLeaveRequested;
            
            State.OnPhotosDeveloped -= OnPhotosDeveloped;
            SteamWrapper.Instance.CreatedLobby -= OnCreatedLobby;
            Multiplayer.ServerDisconnected -= ClientOnServerDisconnect;
            Multiplayer.ConnectionFailed -= OnConnectionFailed;
            State.Debug.Spectator.TargetSet -= OnSpectate;
            
            State.BirdAiClient.ClientSpawnBirdRequested -= ClientSpawnBird;
            State.BirdAiClient.ClientCommandPacketRequested -= ClientSendWorldCommandPacketToHost;
            State.BirdAiClient.SpawnOneOffSoundPlayerRequested -= ClientSpawnOneOffSoundPlayer;
            State.BirdAiClient.SpawnPlayerParticlesRequested -= ClientSpawnPlayerParticles;
            
            State.SpawnNodeRequested -= SpawnNode;
            State.RequestAddPooled3DSoundPlayer -= AddPooled3DSoundPlayer;
            State.OnPhotosDeveloped -= HandleGuidebookAchievements;
            State.Progression.BiomeUnlocked -= OnBiomeUnlocked;
            State.BirdAiClient.BirdStartedAction -= OnBirdStartedAction;
            
            CoreState.SerializedState.Settings.ValueChanged -= OnSettingChanged;
            State.TextChat.ChatMessageSendRequested -= SendChatMessageFromThisClient;
            
            Multiplayer.PeerConnected -= OnPeerConnected;
            Multiplayer.PeerDisconnected -= OnPeerDisconnected;
            
            State.PlayerList.RemovedPlayer -= OnPlayerRemoved;
            
            State.PlayErrorSoundRequested -= PlayErrorSound;
        };
        
        // Builds the pool of 10 players on the SoundEffects bus. Their MaxDistance matches the
        // radius HandlePooledSoundPlayers uses to skip distant emitters.
        for (var i = 0; i < 10; i++)
        {
            var player = new AudioStreamPlayer3D()
            {
                MaxDistance = PooledSoundPlayerDistance,
                Bus = "SoundEffects",
            };
            _soundPlayerPool.Add(player);
            AddChild(player);
        }
    }

    private void PlayErrorSound()
    {
        _errorSound.Get(this).Play();
    }

    /// <summary>
    /// The logout sound plays only for other players; when the removed id is the local player's,
    /// the method returns silently.
    /// </summary>
    private void OnPlayerRemoved(int playerId)
    {
        if (State.LocalPlayerState.PlayerId == playerId)
        {
            // No sound, we left locally
            return;
        }
        
        _playerLogoutSound.Get(this).Play();
    }

    private void SendChatMessageFromThisClient(string message)
    {
        // The receiving RPC uses CallLocal, so the message also runs on this client and the sender
        // sees its own message in chat.
        Rpc(MethodName.RpcReceiveChatMessage, message);
    }

    private void SendAnnouncement(string message)
    {
        // Sent through an Authority-mode RPC, so only the multiplayer authority can issue it; the
        // host wires this method to the chat announcement event in SetupAsHost.
        Rpc(MethodName.RpcReceiveAnnouncement, message);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    private void RpcReceiveChatMessage(string message)
    {
        // The sender id is taken from the RPC context rather than from the message text.
        var senderId = Multiplayer.GetRemoteSenderId();
        State.TextChat.InvokeChatMessageReceived(senderId, message);
    }
    
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
    private void RpcReceiveAnnouncement(string message)
    {
        State.TextChat.AnnounceLocally(message);
    }

    private void OnPeerConnected(long peerId)
    {
        LocalClient.Print($"PEER CONNECTED: {peerId}");
    }

    private void OnPeerDisconnected(long id)
    {
    }

    private void OnSettingChanged(string settingName)
    {
        // Only DetailDistance matters here. The culling pass is rerun over the loaded level so
        // qualifying nodes get the new range; before a level exists, LoadLevel applies the setting
        // when the level arrives.
        if (settingName == nameof(SerializableSettings.DetailDistance))
        {
            if (_levelInstanceRoot != null!)
            {
                SetupCullList(_levelInstanceRoot);
            }
        }
    }

    private void OnBirdStartedAction(Birds.Bird bird, BirdAction birdAction)
    {
        // Only ground seed-eating at a SeedHangout counts. The achievement is earned only when
        // that hangout's owner id equals this peer's id; a null id from GetUniqueIdSafe never
        // matches.
        if (birdAction is BirdActionGroundEatSeeds groundEatSeedsAction)
        {
            if (groundEatSeedsAction.Hangout is SeedHangout seedHangout)
            {
                LocalClient.Print($"{bird.Name} is eating seeds placed by Player[{seedHangout.OwnerPlayerId}]");
                if (seedHangout.OwnerPlayerId == Multiplayer.GetUniqueIdSafe())
                {
                    CoreState.Achievements.TryEarn(AchievementEnum.FeedABird);
                }
            }
        }
    }

    private void OnBiomeUnlocked(BiomeEnum biome, bool isQuiet)
    {
        // Quiet unlocks, such as the OpenGateCommand with IsQuiet set that HostInitializeNewPeer
        // sends, return here with no sound, chat line or save change.
        if (isQuiet)
        {
            return;
        }

        _biomeUnlockedSound.Get(this).Play();
        State.TextChat.AnnounceLocally(CoreState.TranslatedFromId(LocalizationTableIds.ANNOUNCE_UNLOCKED_BIOME_1,
            CoreState.Translated(biome.ReadOrDefault().BiomeNameLocalized)));

        // Only the host records the unlock in the save file and marks it dirty, so on clients this
        // path changes only sound and chat.
        if (State.IsHost)
        {
            CoreState.SerializedState.SaveFile.Progression.MarkBiomeUnlocked(biome);
            CoreState.SerializedState.SaveFileDirty = true;
        }
    }

    private void HandleGuidebookAchievements(List<ScoredPhoto> photos)
    {
        // The first pass collects the point-of-interest configs whose biome is one of the current
        // level's biomes. If none match, the check loop never runs, hasAllPoints stays true and
        // the achievement is still attempted.
        var currentLevel = State.CurrentLevel.ReadOrDefault();
        var pointsOfInterestForLevel = new List<PointOfInterestConfig>();
        var biomes = currentLevel.Biomes.ToHashSet();
        foreach (var config in ConfigServer.Instance.GetAllInstancesOfType<PointOfInterestConfig>())
        {
            if (biomes.Contains(config.Biome))
            {
                pointsOfInterestForLevel.Add(config);
            }
        }

        // Stops at the first point of interest with no photo in the guidebook.
        var hasAllPoints = true;
        foreach (var point in pointsOfInterestForLevel)
        {
            if (!CoreState.SerializedState.SaveFile.Guidebook.HasPointOfInterestPhoto(point.UidAsEnum()))
            {
                hasAllPoints = false;
                break;
            }
        }

        if (hasAllPoints)
        {
            CoreState.Achievements.TryEarn(currentLevel.AllPointsOfInterestAchievement);
        }

        // Everything else
        // - one photo per biome
        // - all bird species
        // - all poses
        // - all 3 stars
        // - all shinies
        var allBirds = GameConstants.AllBirdData.AllBirdSpeciesSortedForLevel(State.CurrentLevel).ToList();
        // The second pass walks every species of the level once, tracking five flags. Each flag
        // starts true and is cleared by the first species that fails its condition.
        var save = CoreState.SerializedState.SaveFile;
        var guidebook = save.Guidebook;
        var history = save.History;
        var hasAtLeastOneBird = true;
        var hasAllPoses = true;
        var hasAll3Stars = true;
        var hasAllShinies = true;
        // Starts with all of the level's biomes. Each species with at least one photo removes its
        // preferred biomes, and the achievement needs the set to end empty.
        var remainingBiomes =  currentLevel.Biomes.ToHashSet();
        // The number of guidebook poses each species must fill. For example, with 3 poses a
        // species needs 3 entries for the poses flag and 3 entries with at least 3 stars for the
        // stars flag.
        var maxPosesForDex = BirdGameData.Serialization.SerializationConstants.GuidebookPoses().Count();
        foreach (var birdSpecies in allBirds)
        {
            var speciesEnum = birdSpecies.UidAsEnum();
            var thisBirdHasAnyPoses = 0;
            var thisBirdHasAll3StarsInAnyPose = 0;
            // Shiny sightings are keyed by the species id cast to uint; a species never seen shiny
            // clears the shinies flag.
            if (!history.ShinySightings.ContainsKey((uint)speciesEnum))
            {
                hasAllShinies = false;
            }
            // A missing pose entry clears both the pose and star flags at once. A present entry
            // counts toward the species' pose total, and also toward its star total if it has 3 or
            // more stars.
            foreach (var guidebookPose in BirdGameData.Serialization.SerializationConstants.GuidebookPoses())
            {
                var key = new GuidebookKey(speciesEnum, guidebookPose);
                if (guidebook.GetValueOrDefault(key) is not { } entry)
                {
                    hasAllPoses = false;
                    hasAll3Stars = false;
                    continue;
                }

                thisBirdHasAnyPoses++;
                if (entry.StarCount >= 3)
                {
                    thisBirdHasAll3StarsInAnyPose++;
                }
            }

            // A species with no entry in any pose clears this flag, so the achievement needs a
            // photo of every species of the level.
            if (thisBirdHasAnyPoses == 0)
            {
                hasAtLeastOneBird = false;
            }

            // Only track one photo per biome that is actually in the level
            if (thisBirdHasAnyPoses > 0)
            {
                // Preferred biomes outside the level are not in the set, so removing them has no
                // effect.
                foreach (var biome in birdSpecies.PreferredBiomes)
                {
                    remainingBiomes.Remove(biome);
                }
            }

            // Example with 3 poses: a species with entries in 2 poses gives 2 < 3 and clears
            // hasAllPoses. If only one of those entries has 3 stars, 1 < 3 also clears
            // hasAll3Stars.
            if (thisBirdHasAnyPoses < maxPosesForDex)
            {
                hasAllPoses = false;
            }
            
            if (thisBirdHasAll3StarsInAnyPose < maxPosesForDex)
            {
                hasAll3Stars = false;
            }
        }

        // TryEarn is called for every achievement whose flag survived, each time photos are
        // developed; whether an already earned one is repeated is left to the achievements
        // service.
        if (remainingBiomes.Count == 0)
        {
            CoreState.Achievements.TryEarn(currentLevel.OnePhotoPerBiomeAchievement);
        }

        if (hasAtLeastOneBird)
        {
            CoreState.Achievements.TryEarn(currentLevel.AtLeastOneBirdAchievement);
        }

        if (hasAllPoses)
        {
            CoreState.Achievements.TryEarn(currentLevel.AllPosesAchievement);
        }
        
        if (hasAll3Stars)
        {
            CoreState.Achievements.TryEarn(currentLevel.All3StarsAchievement);
        }
        
        if (hasAllShinies)
        {
            CoreState.Achievements.TryEarn(currentLevel.AllShiniesAchievement);
        }
    }

    private void AddPooled3DSoundPlayer(SoundIntervalPlayer player)
    {
        // The list only grows; HandlePooledSoundPlayers decides each frame whether an emitter is
        // close enough to update.
        _pooledIntervalSoundPlayers.Add(player);
    }

    /// <summary>
    /// Starts at the current pool index and steps forward while the player there is still playing,
    /// wrapping with modulo. Example: index 9 busy gives (9 + 1) % 10 = 0. If the search comes back
    /// to the starting index, all players are busy and the sound is dropped.
    /// </summary>
    private void PlayAudioWithNextPooledPlayer(AudioStream stream, Vector3 position)
    {
        var startingIndex = _soundPlayerPoolIndex;
        var currentPlayer = _soundPlayerPool[_soundPlayerPoolIndex];

        void GoToNextIndex()
        {
            _soundPlayerPoolIndex++;
            _soundPlayerPoolIndex %= _soundPlayerPool.Count;
            currentPlayer = _soundPlayerPool[_soundPlayerPoolIndex];
        }

        while (currentPlayer.IsValid() && currentPlayer.IsPlaying())
        {
            GoToNextIndex();
            if (_soundPlayerPoolIndex == startingIndex)
            {
                return;
            }
        }

        // The index is not advanced after playing, so the next call starts on this player and
        // steps past it while it is still playing.
        currentPlayer.GlobalPosition = position;
        currentPlayer.Stream = stream;
        currentPlayer.Play();
    }
    
    

    private void SetupCullList(LevelFunctional mapRoot)
    {
        // A hash set makes the per-node texture lookups cheap while walking every descendant of
        // the level.
        var cullHash = _neverCullList.ToHashSet();
        foreach (var node in mapRoot.GetAllDescendants())
        {
            if (node is MeshInstance3D meshInstance3D)
            {
                // Only meshes reporting exactly one surface override slot are considered. Their
                // active material must be a BaseMaterial3D with an albedo texture outside the
                // never-cull list, and the node must be visible when this pass runs.
                if (meshInstance3D.GetSurfaceOverrideMaterialCount() == 1)
                {
                    if (meshInstance3D.GetActiveMaterial(0) is BaseMaterial3D mat)
                    {
                        if (mat.AlbedoTexture != null! && !cullHash.Contains(mat.AlbedoTexture) &&
                            meshInstance3D.Visible)
                        {
                            // A VisibilityRangeEnd of 0 disables range culling in Godot, so a
                            // detail distance of 0 leaves these meshes always drawn.
                            meshInstance3D.VisibilityRangeEnd = CoreState.SerializedState.Settings.DetailDistance;
                        }
                    }
                }
            }

            if (node is Sprite3D sprite3D)
            {
                // Sprites qualify when their texture is outside the never-cull list, they are
                // visible and they are not Sprite3DAntiCull; nodes hidden at this moment keep
                // their current range.
                if (!cullHash.Contains(sprite3D.Texture) && sprite3D.Visible && sprite3D is not Sprite3DAntiCull)
                {
                    sprite3D.VisibilityRangeEnd = CoreState.SerializedState.Settings.DetailDistance;
                }
            }
        }
    }

    private void SpawnNode(Node node, Vector3 position)
    {
        // Both steps are deferred and run in queue order. The node is therefore in the tree when
        // its GlobalPosition is set, which Godot needs for a global transform.
        CallDeferred(MethodName.AddChild, node);
        node.SetDeferred(PropertyName.GlobalPosition, position);
    }

    private void OnBiomeChanged(BiomeEnum[] currentBiomes)
    {
        // The last biome in the array picks the ambience; an empty array leaves the current
        // ambience playing unchanged.
        if (currentBiomes.Length > 0)
        {
            SetBiomeAmbienceSound(currentBiomes.Last());
        }
    }

    private void SetBiomeAmbienceSound(BiomeEnum biome)
    {
        // Biomes without an environmental sound return here, so the previous ambience keeps
        // playing.
        var ambientSound = biome.ReadOrDefault().EnvironmentalSound;
        if (!ambientSound.HasValue())
        {
            return;
        }

        AudioStreamPlayer soundPlayer;
        if (_biomeAmbientSoundPlayers.TryGetValue(biome, out var player))
        {
            soundPlayer = player;
        }
        else
        {
            // Created once per biome. Autoplay starts it when it enters the tree, and the Finished
            // handler restarts it so it loops.
            soundPlayer = new AudioStreamPlayer()
            {
                Bus = "SoundEffects",
                Autoplay = true,
                Stream = ambientSound,
            };
            soundPlayer.Finished += () =>
            {
                soundPlayer.Play();
            };
            AddChild(soundPlayer);
            _biomeAmbientSoundPlayers.Add(biome, soundPlayer);
        }
        
        var tweenableFloat = MakeTweenableVolume(soundPlayer);
        // Queued on the sequence tween after any earlier fade. When it runs, it fades this biome's
        // player to linear volume 1 and every other biome player in the dictionary to 0, each over
        // a duration of 1 with linear easing, as one multiplexed tween.
        _biomeSoundTween.Add(new DynamicTween(() =>
        {
            var multiTween = new MultiplexTween();
            multiTween.Add(tweenableFloat.TweenTo(1, 1, Ease.Linear));
            foreach (var (dictBiome, dictPlayer) in _biomeAmbientSoundPlayers)
            {
                if (dictBiome != biome)
                {
                    var tweenable = MakeTweenableVolume(dictPlayer);
                    multiTween.Add(tweenable.TweenTo(0, 1, Ease.Linear));
                }
            }

            return multiTween;
        }));
    }

    private static TweenableFloat MakeTweenableVolume(AudioStreamPlayer soundPlayer)
    {
        // The getter lets a tween start from the player's current linear volume, and the setter
        // writes each step back to the same player.
        return new TweenableFloat(
            () => soundPlayer.VolumeLinear,
            (v) => soundPlayer.VolumeLinear = v);
    }
    
    private void ClientSendWorldCommandPacketToHost(WorldCommandType commandType, byte[] bytes)
    {
        // The packet is decoded locally only to ask ShouldExecuteForEveryone. Broadcast commands
        // go to every peer, and to this one through CallLocal; all others go only to peer 1, the
        // Godot server id, which is this node itself when the host sends.
        var commandInstance = BirdAiUtilities.UnmarshallWorldCommand(commandType, bytes);
        if (commandInstance.ShouldExecuteForEveryone())
        {
            Rpc(MethodName.RpcHostReceiveWorldCommandPacket, (int)commandType, bytes);
        }
        else
        {
            RpcId(1, MethodName.RpcHostReceiveWorldCommandPacket, (int)commandType, bytes);
        }
        
    }

    private void HostBroadcastCommandPacket(BirdCommandType commandType, byte[] bytes)
    {
        // Wired to the bird AI server in SetupAsHost, so only the host broadcasts bird commands;
        // the receiving RPC also runs locally on the host.
        Rpc(MethodName.RpcReceiveBirdCommandPacket, (int)commandType, bytes);
    }

    private void HostSendCommandBirdPacketToPeer(long peerId, BirdCommandType commandType, byte[] bytes)
    {
        // Host-to-one-peer variants, used when a single peer needs a command, such as catching up
        // a new joiner.
        RpcId(peerId, MethodName.RpcReceiveBirdCommandPacket, (int)commandType, bytes);
    }
    
    private void HostSendCommandWorldPacketToPeer(long peerId, WorldCommandType commandType, byte[] bytes)
    {
        RpcId(peerId, MethodName.RpcHostReceiveWorldCommandPacket, (int)commandType, bytes);
    }
    
    /// <summary>
    /// Authority mode means only the host can call this; CallLocal makes the host apply the same
    /// bird commands to its own state.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.Authority, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable, CallLocal = true)]
    public void RpcReceiveBirdCommandPacket(int commandTypeInt, byte[] bytes)
    {
        var commandInstance = BirdAiUtilities.UnmarshallBirdCommand((BirdCommandType)commandTypeInt, bytes);
        State.BirdAiServer.ClientReceiveBirdCommand(commandInstance, State);
    }
    
    /// <summary>
    /// AnyPeer mode lets clients deliver world commands. The command runs against the receiving
    /// peer's State, on the host and, for broadcast commands, on every peer.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable, CallLocal = true)]
    public void RpcHostReceiveWorldCommandPacket(int commandTypeInt, byte[] bytes)
    {
        var commandInstance = BirdAiUtilities.UnmarshallWorldCommand((WorldCommandType)commandTypeInt, bytes);
        commandInstance.Execute(State);
    }

    /// <summary>
    /// Host-only handler. It disconnects the first player whose Steam id matches; an unknown id
    /// does nothing.
    /// </summary>
    private void OnKickRequestedById(ulong targetSteamId)
    {
        foreach (var (peerId, player) in State.PlayerList.IdsAndPlayers())
        {
            if (player.SteamId == targetSteamId)
            {
                HostKick(peerId);
                return;
            }
        }
    }

    private void OnKickRequestedByName(string playerNameQuery)
    {
        foreach (var (peerId, player) in State.PlayerList.IdsAndPlayers())
        {
            // Peer 1 is the host, so a name query never kicks the host itself.
            if (peerId == 1) continue;
            // The player name is lowercased before the prefix test, so a query of "ali" matches a
            // player named "Alice"; only the first match in list order is kicked.
            if (State.PlayerList.GetNameOfPeer(peerId).ToLowerInvariant().StartsWith(playerNameQuery))
            {
                HostKick(peerId);
                return;
            }
        }
    }

    private void HostKick(int peerId)
    {
        LocalClient.Print($"Disconnecting Peer: {peerId}");
        // Disconnecting raises PeerDisconnected on the host, which leads to HostDeletePlayer
        // broadcasting the removal.
        Multiplayer.MultiplayerPeer.DisconnectPeer(peerId);
    }

    private void OnLeaveRequested(LeaveReason leaveReason)
    {
        LocalClient.Print($"Disconnecting from server for reason: {leaveReason}");

        // The peer is closed before the main menu loads; if the core is gone, nothing more
        // happens.
        CloseMultiplayerPeer();
        _core.GetOrNull(this)?.LoadMainMenu(menu =>
        {
            menu.ShowLeaveExplainer(leaveReason);
        });
    }

    private void CloseMultiplayerPeer()
    {
        // Closes any current peer and clears the property; the null-conditional call allows
        // running when no peer was ever assigned.
        Multiplayer.MultiplayerPeer?.Close();
        Multiplayer.MultiplayerPeer = null;
    }

    /// <summary>
    /// Checks run in order: no snapshot or an empty version means an invalid lobby, and a version
    /// different from this build's network string is a mismatch. Only then are the lobby's settings
    /// adopted and a client peer to the owner created.
    /// </summary>
    public void StartAsSteamJoiner(ulong lobbyId, ulong ownerSteamId)
    {
        LocalClient.Print($"JOIN: Joined lobby {lobbyId}");
        
        var lobbySnapshot = SteamWrapper.Instance.GetLobbySnapshot(lobbyId);
        if (lobbySnapshot == null!)
        {
            // Cannot join, not a good lobby! Leave
            State.Host.Leave(LeaveReason.LobbyIsNotValid);
            return;
        }

        var versionString = lobbySnapshot.VersionString;
        LocalClient.Print("JOIN: This lobby is using version: " + versionString);
        if (string.IsNullOrWhiteSpace(versionString))
        {
            // Cannot join, not a good lobby! Leave
            State.Host.Leave(LeaveReason.LobbyIsNotValid);
            return;
        }

        if (versionString != VersionManager.GetVersion().NetworkString())
        {
            State.Host.Leave(LeaveReason.LobbyVersionMismatch);
            return;
        }

        // Assume we get the lobby settings we expect. If we don't, we can't join.
        State.LobbySettings = lobbySnapshot.LobbySettings;
        
        var clientPeer = SteamWrapper.Instance.CreatePeerAsClient(ownerSteamId);
        if (clientPeer == null!)
        {
            State.Host.Leave(LeaveReason.FailedToCreateServer);
            return;
        }

        var memberList = SteamWrapper.Instance.GetMembersOfLobby(lobbyId).ToList();
        LocalClient.Print("JOIN: Lobby members: " + string.Join(", ", memberList));

        // The member list includes this player's own Steam id, as the loop below skips it, so a
        // count above 1 means someone else is present.
        if (memberList.Count > 1)
        {
            CoreState.Achievements.TryEarn(AchievementEnum.ForYouInMyUnsubscevable);
        }
        
        // Every other member must send a heartbeat. The scrim flag set below stays up until
        // HandleHeartbeat hears from all of them or the 10 second wait ends.
        HeartbeatMonitor.Start();
        foreach (var entry in memberList)
        {
            // Don't care about heartbeat from ourselves.
            if (entry == SteamWrapper.Instance.GetSteamId())
            {
                continue;
            }
            LocalClient.Print($"JOIN: Started waiting for heartbeat for: {entry}");
            HeartbeatMonitor.Add(entry);
        }
            
        LocalClient.Print("JOIN: Waiting for heartbeats, setting loading scrim flag");
        CoreState.LoadingStatus.AddLoadingScrimFlag("waiting_for_heartbeats_from_all_players");
            
        LocalClient.Print($"JOIN: Created client peer with ID: {clientPeer.GetUniqueId()}");
        LocalClient.Print("JOIN: Assigning peer");
        // Clearing the property before assigning detaches whatever peer was active; every path
        // that installs a peer uses the same two-step assignment.
        Multiplayer.MultiplayerPeer = null;
        Multiplayer.MultiplayerPeer = clientPeer;
        LocalClient.Print("JOIN: Waiting for host...");

        SetupAsClient();
    }

    /// <summary>
    /// Debug actions keyed by the first item: "poop", "thirdperson" and "hidelevel". An empty list
    /// or an unknown word does nothing.
    /// </summary>
    private void OnArbitraryAction(List<string> items)
    {
        if (items.Count == 0)
        {
            return;
        }

        if (items[0] == "poop")
        {
            _localPlayer?.SpawnPoopDecal();
        }

        if (items[0] == "thirdperson")
        {
            State.LocalPlayerState.ToggleThirdPerson();
        }

        if (items[0] == "hidelevel")
        {
            if (_levelInstanceRoot != null!)
            {
                _levelInstanceRoot.Visible = !_levelInstanceRoot.Visible;
            }
        }
    }

    private void SetupAsClient()
    {
        LocalClient.Print("JOIN: Setting up as client");
        // Takes this peer's unique id as the player id, falling back to 1 when no id is available,
        // before the game starts.
        State.LocalPlayerState.PlayerId = Multiplayer.GetUniqueIdSafe() ?? 1;
        
        State.StartGame();
    }

    /// <summary>
    /// Runs when Steam reports the lobby requested by StartAsSteamHost. If no host peer can be
    /// created, the session leaves with FailedToCreateServer.
    /// </summary>
    private void OnCreatedLobby(SteamLobbySnapshot lobbySnapshot)
    {
        LocalClient.Print("HOST: Created Lobby");
        _hostPeer = SteamWrapper.Instance.CreatePeerAsHost(out var error);
        if (error != Error.Ok)
        {
            LocalClient.Print("Failed to create server");
            State.Host.Leave(LeaveReason.FailedToCreateServer);
            return;
        }
        
        LocalClient.Print("HOST: Assigning host peer");
        Multiplayer.MultiplayerPeer = null;
        Multiplayer.MultiplayerPeer = _hostPeer;

        LocalClient.Print("HOST: Uploading Lobby Settings");
        // The lobby settings are uploaded so joiners can read them back from their lobby snapshot
        // in StartAsSteamJoiner.
        lobbySnapshot.HostUploadLobbySettings(State.LobbySettings);

        LocalClient.Print("HOST: Peer is setup, setting up as host");
        SetupAsHost();
    }

    public override void _Process(double delta)
    {
        // Advances the ambience crossfade queue and clears it once the queued fades are done.
        _biomeSoundTween.UpdateAndClearIfDone((float)delta);
        
        HandlePooledSoundPlayers((float)delta);

        // Bird AI runs only on the multiplayer authority after the level has loaded. Its time step
        // is scaled by the debug speed: delta 0.016 at speed 2 gives 0.032.
        if (this.IsMultiplayerAuthoritySafe() && _hasLoadedLevel)
        {
            var adjustedDelta = (float)delta * State.Debug.BirdAiSpeed;
            State.BirdAiServer.Update(State, adjustedDelta);
        }
        
        // Buffered commands received by RPC this frame are run here, after the bird AI update.
        _commandBuffer.Poll();
    }

    private void HandlePooledSoundPlayers(float dt)
    {
        // The listener is the local player's face position. Emitters farther than 25 units are
        // skipped entirely, so their timers do not advance while out of range; at 30 units the
        // squared distance of 900 exceeds 625.
        var listenerPosition = State.LocalPlayerState.FacePosition.Value;
        const int sqrDistance = PooledSoundPlayerDistance * PooledSoundPlayerDistance;
        foreach (var player in _pooledIntervalSoundPlayers)
        {
            if (player.Position.DistanceSquaredTo(listenerPosition) > sqrDistance)
            {
                continue;
            }
            
            var maybeStream = player.UpdateAndPoll(dt);
            if (maybeStream != null)
            {
                PlayAudioWithNextPooledPlayer(maybeStream, player.Position);
            }
        }
    }

    public override void _PhysicsProcess(double delta)
    {
        // Only the authority resizes voice stink areas, to ten times each player's average voice
        // volume; an average of 0.3 gives 3.
        if (this.IsMultiplayerAuthoritySafe())
        {
            foreach (var player in State.PlayerList.AllPlayers())
            {
                player.VoiceStinkArea.SetSizeAndPosition(player.VoiceCaptureBus.AverageVolume * 10);
            }
        }
        
        // Heartbeats and pings are processed every physics tick on every peer, whether host or
        // client.
        HandleHeartbeat();
        SendHeartbeatIfReady(delta);
    }

    private void HandleHeartbeat()
    {
        // Reads the packet waiting on the heartbeat channel, if there is one, each tick.
        // Heartbeats update the monitor, pings are answered with a pong carrying the same Id, and
        // pongs become ping times.
        var data = SteamWrapper.Instance.ReadAvailablePackets(SteamWrapper.HeartbeatChannel);
        if (data != null!)
        {
            var fromSteamId = data.Value.SteamIdOfSender;
            var message = ByteMarshaller.FromBytes<HeartbeatOrPingMessage>(data.Value.Data);
            if (message.MessageType == SimpleNetworkMessageType.Heartbeat)
            {
                HeartbeatMonitor.Update(fromSteamId, message);
            }

            if (message.MessageType == SimpleNetworkMessageType.Ping)
            {
                // Reply to the ping with a pong
                SteamWrapper.Instance.SendSimpleMessage(fromSteamId, new HeartbeatOrPingMessage()
                {
                    Id = message.Id,
                    MessageType = SimpleNetworkMessageType.Pong,
                    SentTime = TimeUtilities.TimeNowMilliseconds()
                });
            }
            
            if (message.MessageType == SimpleNetworkMessageType.Pong)
            {
                // Only a pong for the current round counts. Example: ping 7 sent at 1000 ms and
                // its pong read at 1085 ms records 85 ms; a late pong for round 6 is ignored.
                if (_currentPing.Id == message.Id)
                {
                    var elapsed = TimeUtilities.TimeNowMilliseconds() - _currentPing.StartTimestamp;
                    var maybePeerId = SteamIdToPeerId(fromSteamId);
                    // A Steam id with no spawned player gives no peer id, and the ping time is
                    // dropped.
                    if (maybePeerId != null)
                    {
                        RecordPlayerPing((int)maybePeerId, elapsed);
                    }
                }
            }
        }

        // While waiting for first heartbeats, hearing from everyone lifts the scrim and switches
        // the monitor to live. After 10,000 ms the wait ends anyway and missing members are
        // logged; only a silent lobby owner makes this client leave.
        if (HeartbeatMonitor.Mode == HeartbeatMonitor.MonitorMode.WaitingForFirstHeartbeat)
        {
            if (HeartbeatMonitor.HasHeardFromEveryone())
            {
                LocalClient.Print("Got heartbeats from everyone!");
                CoreState.LoadingStatus.RemoveLoadingScrimFlag("waiting_for_heartbeats_from_all_players");
                HeartbeatMonitor.SetToLive();
            }
            else if (HeartbeatMonitor.MillisecondsSinceStart() > 10 * 1000)
            {
                LocalClient.Error("Heartbeat wait timed out!");
                foreach (var entry in HeartbeatMonitor.ClientsNotHeardFrom())
                {
                    LocalClient.Error($"Never got a heartbeat from: {entry} {SteamWrapper.Instance.GetFriendPersonaName(entry)}");
                }
                CoreState.LoadingStatus.RemoveLoadingScrimFlag("waiting_for_heartbeats_from_all_players");
                HeartbeatMonitor.SetToLive();

                if (CoreState.CurrentSteamLobbyId is { } lobbyId)
                {
                    var lobbyOwner = Steam.GetLobbyOwner(lobbyId);
                    if (!HeartbeatMonitor.HasHeardFrom(lobbyOwner))
                    {
                        LocalClient.Error("Never got heartbeat after timeout");
                        State.Host.Leave(LeaveReason.ConnectionWithHostFailed);
                    }
                }
            }
        }
    }

    private int? SteamIdToPeerId(ulong steamId)
    {
        // Linear search over the player list; it returns null when no spawned player has this
        // Steam id.
        foreach (var (peerId, player) in State.PlayerList.IdsAndPlayers())
        {
            if (player.SteamId == steamId)
            {
                return peerId;
            }
        }

        return null;
    }

    private void SendHeartbeatIfReady(double delta)
    {
        // Heartbeats and pings are sent only while in a Steam lobby; ENet sessions skip this
        // entirely.
        if (CoreState.CurrentSteamLobbyId == null)
        {
            return;
        }

        _heartbeatCooldown -= (float)delta;
        if (_heartbeatCooldown > 0)
        {
            // Still on cooldown
            return;
        }

        SteamWrapper.Instance.SendHeartbeatToEveryoneInLobby((ulong)CoreState.CurrentSteamLobbyId);
        GetPingOfEveryoneInLobby();
        // One second between rounds, about 60 physics ticks at 60 Hz. Each round also starts a new
        // ping id, so pongs from the previous round no longer match.
        _heartbeatCooldown = 1;
    }

    private void GetPingOfEveryoneInLobby()
    {
        // Each round's id is the previous one plus one, so the first round after construction uses
        // id 1. The start time is what a matching pong is measured against.
        _currentPing = new LocalPingInfo()
        {
            Id = _currentPing.Id + 1,
            StartTimestamp = TimeUtilities.TimeNowMilliseconds()
        };
        if (CoreState.CurrentSteamLobbyId != null!)
        {
            SteamWrapper.Instance.SendSimpleMessageToEveryoneInLobby((ulong)CoreState.CurrentSteamLobbyId, new HeartbeatOrPingMessage()
            {
                Id = _currentPing.Id,
                MessageType = SimpleNetworkMessageType.Ping,
                SentTime = TimeUtilities.TimeNowMilliseconds(),
            });
        }
    }

    
    private static bool ShouldCull(Vector3 spritePosition, Vector3 cameraPosition, float distanceSquared)
    {
        // Compares squared distances, so the caller passes the radius already squared: 400 for 20
        // units. Positions at or inside that radius return true.
        return spritePosition.DistanceSquaredTo(cameraPosition) <= distanceSquared;
    }

    private void OnSendBufferedCommand(Node node, string functionName, Godot.Variant[] args)
    {
        // Packs the node, function name and arguments and sends them to every peer through an
        // Authority RPC. Receivers, the sender included, queue them and run them at the next
        // _Process poll.
        Rpc(MethodName.RpcReceiveBufferedCommand, CommandBuffer.ConstructCommandArgs(this, node, functionName, args));
    }

    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    public void RpcReceiveBufferedCommand(Godot.Collections.Array rawArgs)
    {
        _commandBuffer.Add(this, rawArgs);
    }
    
    private void OnSendMessage(string message)
    {
        // Debug round trip: every peer, the sender included, only logs the text.
        Rpc(MethodName.RpcReceiveMessage, message);
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable)]
    private void RpcReceiveMessage(string message)
    {
        LocalClient.Print("Received message " + message);
    }

    private void HostDeletePlayer(long id)
    {
        // Wired to PeerDisconnected in SetupAsHost, so the host tells every peer to remove the
        // departed player.
        Rpc(MethodName.RpcDeletePlayer, id);
    }

    public void ClientSpawnPlayerParticles(Vector3 position, Color color, int peerId)
    {
        // An unknown peer id spawns nothing.
        if (State.PlayerList.GetPlayerById(peerId) is { } player)
        {
            SpawnDespawnParticleForPlayer(player, color, position);
        }
    }

    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
    private void RpcDeletePlayer(long id)
    {
        LocalClient.Print($"Destroying player {id} due to disconnect");
        var player = State.PlayerList.GetPlayerById((int)id);
        // A peer that disconnected before its player existed has nothing to remove.
        if (player == null)
        {
            return;
        }
        
        // Particles are spawned before QueueFree because they read the player's body color and
        // position. The heartbeat monitor then stops expecting this player's Steam id.
        SpawnDespawnParticleForPlayer(player);
        HeartbeatMonitor.Remove(player.SteamId);
        player.QueueFree();
    }

    private void SpawnDespawnParticleForPlayer(PlayerController player, Color? color = null, Vector3? position = null)
    {
        color ??= player.CurrentVisibleCosmetics.BodyColor;
        var particle = _despawnParticle.LoadAndInstantiate();
        // The particle material is duplicated before recoloring. The mesh resource is shared
        // between instances of the particle scene, so changing its material directly would tint
        // every despawn effect.
        if (particle.Particles.DrawPass1.SurfaceGetMaterial(0).Duplicate() is StandardMaterial3D materialCopy)
        {
            materialCopy.AlbedoColor = color.Value;
            particle.Particles.DrawPass1.SurfaceSetMaterial(0, materialCopy);
        }

        AddChild(particle);
        position ??= player.GlobalPosition;
        // The effect is raised 1.5 units above the given or player position.
        particle.GlobalPosition = position.Value + new Vector3(0, 1.5f, 0);
    }

    public void StartAsENetClient()
    {
        CreateENetClient();
        SetupAsClient();
    }

    private void OnConnectionFailed()
    {
        // Raised on a client whose connection attempt fails; the session leaves to the menu with
        // an explanation.
        State.Host.Leave(LeaveReason.FailureToConnectToOtherPeer);
    }

    private void CreateENetClient()
    {
        // Connects to the local machine on PortNumber; a create error requests a leave with
        // FailedToConnectToENetHost.
        var error = _eNetPeer.CreateClient("localhost", PortNumber);
        if(error != Error.Ok)
        {
            State.Host.Leave(LeaveReason.FailedToConnectToENetHost);
        }
        
        Multiplayer.MultiplayerPeer = null;
        Multiplayer.MultiplayerPeer = _eNetPeer;
    }

    private void ClientOnServerDisconnect()
    {
        LocalClient.Print("Lost connection to host");
        // Raised on clients when the host goes away; the session leaves with
        // ConnectionWithHostFailed.
        State.Host.Leave(LeaveReason.ConnectionWithHostFailed);
    }

    /// <summary>
    /// Shared by CreateENetServer and CreateENetClient, so a local client finds the server on the
    /// same port.
    /// </summary>
    private const int PortNumber = 1027;

    /// <summary>
    /// Only stores the settings and asks Steam for a lobby; setup continues in OnCreatedLobby when
    /// the lobby exists.
    /// </summary>
    public void StartAsSteamHost(LobbySettings lobbySettings)
    {
        State.LobbySettings = lobbySettings;
        SteamWrapper.Instance.CreateLobby(lobbySettings.LobbyMode);
    }

    public void StartAsENetHost(LobbySettings lobbySettings)
    {
        // No Steam lobby exists on this path, so telemetry reports lobby id 0, one player and
        // ownership.
        CoreState.Telemetry.Send(new TelemetryEventLobbyJoined()
        {
            PlayerCount = 1,
            LobbyId = 0,
            IsOwner = true,
            LobbySettings = lobbySettings,
        });
        State.LobbySettings = lobbySettings;
        CreateENetServer();
        SetupAsHost();
    }

    private void CreateENetServer()
    {
        // Godot's CreateServer takes the port and the maximum number of clients, here 32.
        _eNetPeer.CreateServer(PortNumber, 32);
        Multiplayer.MultiplayerPeer = null;
        Multiplayer.MultiplayerPeer = _eNetPeer;
    }

    /// <summary>
    /// Host-only setup. Each subscription added here has its removal in the second _onDestroy
    /// lambda. PeerConnected is hooked before the host player spawns, so later joiners get a player
    /// each.
    /// </summary>
    private void SetupAsHost()
    {
        State.LocalPlayerState.PlayerId = Multiplayer.GetUniqueIdSafe() ?? 1;
        State.IsHost = true;
        
        Multiplayer.PeerConnected += HostSpawnPlayer;
        Multiplayer.PeerDisconnected += HostDeletePlayer;

        State.Host.KickRequestedByName += OnKickRequestedByName;
        State.Host.KickRequestedById += OnKickRequestedById;

        State.BirdAiServer.BroadcastCommandPacketRequested += HostBroadcastCommandPacket;
        State.BirdAiServer.SendCommandPacketToPeerRequested += HostSendCommandBirdPacketToPeer;
        State.SendCommandPacketToPeerRequested += HostSendCommandWorldPacketToPeer;
        
        State.BirdAiClient.BirdRegistered += HostMakeBirdBrain;
        State.BirdAiClient.BirdUnregistered += OnBirdUnregistered;
        State.BirdAiClient.PutTimeLimitedSmellAreaRequested += HostSpawnTimeLimitedSmellArea;
        State.BirdAiClient.SpawnWhistleSoundPlayerRequested += HostSpawnWhistleSoundPlayer;
        
        State.TextChat.HostChatAnnouncementSendRequested += SendAnnouncement;
        State.BirdAiClient.SpawnDecalRequested += HostSpawnSeedDecal;
        
        SteamWrapper.Instance.LobbyChatUpdate += OnLobbyChatUpdate;
        
        _onDestroy += () =>
        {
            Multiplayer.PeerConnected -= HostSpawnPlayer;
            Multiplayer.PeerDisconnected -= HostDeletePlayer;

            State.Host.KickRequestedByName -= OnKickRequestedByName;
            State.Host.KickRequestedById -= OnKickRequestedById;

            State.BirdAiServer.BroadcastCommandPacketRequested -= HostBroadcastCommandPacket;
            State.BirdAiServer.SendCommandPacketToPeerRequested -= HostSendCommandBirdPacketToPeer;
            State.SendCommandPacketToPeerRequested -= HostSendCommandWorldPacketToPeer;
            
            State.BirdAiClient.BirdRegistered -= HostMakeBirdBrain;
            State.BirdAiClient.BirdUnregistered -= OnBirdUnregistered;
            State.BirdAiClient.PutTimeLimitedSmellAreaRequested -= HostSpawnTimeLimitedSmellArea;
            State.BirdAiClient.SpawnWhistleSoundPlayerRequested -= HostSpawnWhistleSoundPlayer;
            
            State.TextChat.HostChatAnnouncementSendRequested -= SendAnnouncement;
            State.BirdAiClient.SpawnDecalRequested -= HostSpawnSeedDecal;
            
            SteamWrapper.Instance.LobbyChatUpdate -= OnLobbyChatUpdate;
        };

        // Host bird spawns pick a random point along the level's spawn path, or Vector3.Zero when
        // no level or path is loaded yet.
        State.BirdAiServer.RandomSpawnPositionProvider.SetProvider(() =>
        {
            var spawnPath = _levelInstanceRoot?.SpawnPath;
            if (spawnPath.IsValid())
            {
                return spawnPath.GetRandomPositionAlongPath();
            }

            return Vector3.Zero;
        });
        
        // With progression Off every level biome is unlocked quietly, three biomes giving three
        // unlocks; otherwise only the level's starting biome is.
        foreach (var biome in State.CurrentLevel.ReadOrDefault().Biomes)
        {
            if (State.LobbySettings.BiomeProgressionMode == BiomeProgressionMode.Off ||
                State.CurrentLevel.ReadOrDefault().StartingBiome == biome)
            {
                State.Progression.LocalUnlockBiome(biome, true);
            }
        }
        
        // Biomes unlocked in earlier sessions are then restored quietly from the save file.
        LoadGateSaveData();
        
        LocalClient.Print("HOST: Spawning Host Player");
        // The host spawns its own player as peer 1 before the game and bird AI start.
        HostSpawnPlayer(1);
        
        State.StartGame();
        State.BirdAiServer.Start(State);
    }

    private void ClientSpawnOneOffSoundPlayer(Vector3 position, string soundResourcePath)
    {
        var player = _oneOffSoundPlayerPrefab.LoadAndInstantiate();
        // If the stream cannot be loaded, the instantiated player is never added and nothing
        // plays.
        var stream = SecretResourceLoader.LoadTyped<AudioStream>(soundResourcePath);
        if (stream == null!)
        {
            return;
        }

        player.Stream = stream;
        AddChild(player);
        player.Play();
        // The position is set after AddChild, when the node is in the tree and has a global
        // transform.
        player.GlobalPosition = position;
    }

    private void OnLobbyChatUpdate(ulong lobbyId, ulong changedUser, ulong userMakingChange, Steam.ChatMemberStateChange change)
    {
    }

    private void LoadGateSaveData()
    {
        // Each saved unlock is applied with the quiet flag, so OnBiomeUnlocked plays no sound and
        // does not write the save again.
        var gatesUnlocked = CoreState.SerializedState.SaveFile.Progression.UnlockedBiomes();
        foreach (var biome in gatesUnlocked)
        {
            State.Progression.LocalUnlockBiome(biome, true);
        }
    }

    private void OnBirdUnregistered(int id)
    {
        // Host-only: an unregistered bird loses its AI brain on the host.
        State.BirdAiServer.RemoveBirdBrain(id);
    }

    private void HostSpawnSeedDecal(SeedType seedType, int playerId, int decalId, Vector3 normal, Vector3 position)
    {
        // The seed type travels as its uid, and each receiver resolves it from ConfigServer in
        // RpcSpawnSeedDecal.
        Rpc(MethodName.RpcSpawnSeedDecal, playerId, decalId, normal, position, seedType.Uid());
    }

    private void HostSpawnWhistleSoundPlayer(Vector3 position, BirdSpecies birdSpecies, int randomSeed,
        int playerId)
    {
        // Only the species uid and a random seed are sent; each receiver builds a NoiseBasedRng
        // from the same seed before picking the tweet.
        Rpc(MethodName.RpcSpawnOneOffSoundPlayerDistorted, position, birdSpecies.Uid(), randomSeed, playerId);
    }

    private void HostSpawnTimeLimitedSmellArea(Vector3 position, float radius, float duration)
    {
        // Created only on the host and not sent by RPC here.
        var area = _timeLimitedStinkAreaPrefab.LoadAndInstantiate();
        AddChild(area);
        area.GlobalPosition = position;
        area.Setup(radius, duration, 15f);
    }

    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = true)]
    private void RpcSpawnOneOffSoundPlayerDistorted(Vector3 position, uint birdSpeciesId, int randomSeed,
        int playerId)
    {
        var rng = new NoiseBasedRng(randomSeed);
        var birdSoundPlayer = _oneOffSoundPlayerDistortedPrefab.LoadAndInstantiate();
        // An unknown species or a missing tweet returns before the player is added, so nothing
        // plays.
        var stream = ConfigServer.Instance.GetInstance<BirdSpecies>(birdSpeciesId)?.GetTweet(rng);
        if (stream == null!)
        {
            return;
        }

        birdSoundPlayer.Stream = stream;
        AddChild(birdSoundPlayer);

        // When the whistling player exists, the sound follows them through
        // TrackParentWithPosition. Once they are freed, the last known position is kept; otherwise
        // the sound stays where it started.
        var player = State.PlayerList.GetPlayerById(playerId);
        if (player.IsValid())
        {
            var trackParent = new TrackParentWithPosition();
            var lastKnownPosition = Vector3.Zero;
            trackParent.AssignTargetPosition(new Vector3Provider(() =>
            {
                if (player.IsValid())
                {
                    lastKnownPosition = player.GlobalPosition;
                }

                return lastKnownPosition;
            }));

            birdSoundPlayer.AddChild(trackParent);
        }

        birdSoundPlayer.Play();
        birdSoundPlayer.GlobalPosition = position;
    }

    private void HostMakeBirdBrain(int id, Bird bird)
    {
        // Host-only: every registered bird gets an AI brain on the host.
        State.BirdAiServer.MakeBirdBrain(State, id, bird);
    }

    private void ClientSpawnBird(BirdSpecies birdResource, Vector3 spawnPosition, int id, bool isShiny)
    {
        // Every peer runs this for each spawn command. The node is named from the species short
        // name and the id, so id 42 gives "<short name>_42".
        State.SpawnBag.OnBirdSpawned(birdResource);
        var birdInstance = _birdScene.LoadAndInstantiate();
        birdInstance.Name = birdResource.InstanceInfo.ShortName() + "_" + id;
        birdInstance.LoadFromResource(birdResource);
        // Adding, positioning and setting the id are deferred and run in that order, so the bird
        // is in the tree before its global position and id are applied. IsShiny is set at once.
        CallDeferred(MethodName.AddChild, birdInstance);
        birdInstance.SetDeferred(PropertyName.GlobalPosition, spawnPosition);
        birdInstance.CallDeferred(Bird.MethodName.SetId, id);
        birdInstance.IsShiny = isShiny;
        // A shiny spawn announces the rarity name in chat and plays the shiny alert on each peer
        // that spawns it.
        if (isShiny)
        {
            State.TextChat.AnnounceLocally(CoreState.TranslatedFromId(LocalizationTableIds.NEW_SHINY_ANNOUNCE_1,
                CoreState.Translated(birdInstance.Resource.Rarity.ReadOrDefault().RarityNameLocalized)));
            _shinyAlertSound.Get(this).Play();
        }
    }

    /// <summary>
    /// Runs on the host for peer 1 and for each PeerConnected. A peer id already in the player list
    /// is refused.
    /// </summary>
    private void HostSpawnPlayer(long joiningPeerId = 1)
    {
        LocalClient.Print($"HOST: Spawn Player Requested from peer: {joiningPeerId}");
        var existingPlayer = State.PlayerList.GetPlayerById((int)joiningPeerId);
        if (existingPlayer != null!)
        {
            LocalClient.Error($"HOST: Joining peer ID is already in use by {existingPlayer.PlayerName}");
            return;
        }
        
        if (_playerScene == null)
        {
            LocalClient.Error("HOST: Player scene could not be found and therefore not instantiated");
            return;
        }

        // Only the Steam path has a host peer to ask for Steam ids, so the ban check and the join
        // announcement happen only there.
        if (_hostPeer != null!)
        {
            ulong steamId = _hostPeer.Call("get_steam_id_for_peer_id", joiningPeerId).As<ulong>();
            LocalClient.Print($"HOST: Steam ID connected: {steamId}");
            if (CoreState.SerializedState.SaveFile.BannedIds.Contains(steamId))
            {
                LocalClient.Error("HOST: Checking if player is banned");
                LocalClient.Print("HOST: This steam ID is banned, forcing disconnect and refusing spawn");
                // A banned Steam id is force-disconnected and gets no player.
                Multiplayer.MultiplayerPeer.DisconnectPeer((int)joiningPeerId, true);
                return;
            }
            
            var personaName = SteamWrapper.Instance.GetFriendPersonaName(steamId);
            LocalClient.Print("HOST: Joining player has persona name: " + personaName);
            
            Rpc(MethodName.RpcAnnounceNewPlayer, personaName);
        }
        
        LocalClient.Print("HOST: Instantiating Player");
        var player = _playerScene.Instantiate<PlayerController>();
        LocalClient.Print($"HOST: Assigning Player Name: {joiningPeerId}");
        // The player node is named after its peer id.
        player.Name = joiningPeerId.ToString();
        
        // Used when no spawn point is registered: 10 units above the origin, facing rotation 0.
        var fallbackSpawn = new Vector3(0, 10, 0);
        var spawnPoint = GetNextSpawnPoint();
        LocalClient.Print($"HOST: Deferred Adding Player To Scene: {player.Name}");
        // The add, the positioning and HostInitializeNewPeer are deferred and run in that order,
        // so the new player is in the tree before the peer is caught up.
        CallDeferred(MethodName.AddChild, player);
        player.CallDeferred(PlayerController.MethodName.OwnerSetPosition, spawnPoint?.GlobalPosition ?? fallbackSpawn, spawnPoint?.FacingRotation ?? 0);

        CallDeferred(MethodName.HostInitializeNewPeer, joiningPeerId);
    }

    private PlayerSpawnPoint? GetNextSpawnPoint()
    {
        // Returns the current spawn point and advances the index on all peers by RPC. Example with
        // 3 points: index 2 returns point 2, and the index wraps to (2 + 1) % 3 = 0. No points
        // gives null.
        if (_playerSpawnPoints.IsValidIndex(_playerSpawnPointIndex))
        {
            var spawn = _playerSpawnPoints[_playerSpawnPointIndex];
            Rpc(MethodName.IncrementSpawnPointIndex);
            return spawn;
        }

        return null;
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable, CallLocal = true)]
    public void IncrementSpawnPointIndex()
    {
        // CallLocal makes the calling peer advance its own index together with the others.
        _playerSpawnPointIndex++;
        _playerSpawnPointIndex %= _playerSpawnPoints.Count;
    }

    public void AddPlayerSpawnPoint(PlayerSpawnPoint spawn)
    {
        // Points are used in the order they are added here.
        _playerSpawnPoints.Add(spawn);
    }

    /// <summary>
    /// Catches up the new peer. Every other player runs its catch-up toward the newcomer, every
    /// existing seed decal is sent only to the new peer, then the live birds are sent, then the
    /// unlocked biome gates.
    /// </summary>
    private void HostInitializeNewPeer(long newPlayerId)
    {
        LocalClient.Print($"HOST: Initializing new peer: {newPlayerId}");
        foreach (var (peerId, player) in State.PlayerList.IdsAndPlayers())
        {
            if (peerId == newPlayerId)
            {
                continue;
            }
            
            player.HostCatchUpIncomingPlayer(newPlayerId, peerId);
        }

        foreach (var node in this.GetAllDescendants())
        {
            if (node is BirdSeedDecal seedDecal)
            {
                RpcId(newPlayerId, MethodName.RpcSpawnSeedDecal, seedDecal.PlayerId, seedDecal.DecalId,
                    seedDecal.ReverseNormal, seedDecal.Position, seedDecal.SeedTypeId);
            }
        }

        foreach (var birdId in State.BirdAiClient.AllBirdIds())
        {
            var birdMarionette = State.BirdAiClient.GetBirdMarionette(birdId);
            if (birdMarionette.RealBird == null)
            {
                // Birds we only know about because the host told us are ignored for the initial sync
                continue;
            }

            var oldCommand = birdMarionette.MostRecentCommand;
            if (oldCommand is BirdMigrateCommand || oldCommand is BirdDeleteCommand)
            {
                // Old commands that are no longer relevant to the peer we are syncing since those commands mean
                // something else happened to the bird after spawning, so we skip sending them the spawn command
                continue;
            }
            
            // The bird is sent as a fresh spawn at its current position with seed 0, carrying its
            // shiny flag and species uid.
            var cleanCommand = new BirdSpawnCommand()
            {
                Id = birdId,
                Position = birdMarionette.RealBird.Position,
                RandomSeed = 0,
                IsShiny = birdMarionette.RealBird.IsShiny,
                ResourceUid = birdMarionette.RealBird.Resource.UidAsEnum()
            };
            State.BirdAiServer.HostSendCommandToPeer(newPlayerId, cleanCommand);

            // After the spawn is sent, the host asks the bird's brain, when one exists, to join a
            // nearby hangout or migrate.
            State.BirdAiServer.GetBirdBrain(birdId)?.TryJoinNearbyHangoutOrMigrate();
        }

        foreach (var biome in State.Progression.BiomesUnlockedInThisWorld())
        {
            // Gates are opened quietly, so the joiner gets no sound or announcement per biome.
            State.HostSendCommandToPeer(newPlayerId, new OpenGateCommand()
            {
                Biome = biome,
                IsQuiet = true,
            });
        }
    }

    public void SetLocalPlayer(PlayerController playerController)
    {
        _localPlayer = playerController;
    }

    public void RecordPlayerPing(int peerId, long ping)
    {
        // Stores the round-trip milliseconds from HandleHeartbeat in the player list.
        State.PlayerList.SetPlayerPing(peerId, ping);
    }

    private void OnPhotosDeveloped(List<ScoredPhoto> photos)
    {
        // Marking the save dirty is the only effect here; achievement checks run in
        // HandleGuidebookAchievements on the same event.
        CoreState.SerializedState.SaveFileDirty = true;
    }

    private void OnSpectate(Node3D target)
    {
        // The spectate camera is created on first use and reused for later targets.
        if (!_spectateCamera.IsValid())
        {
            _spectateCamera = _spectateCameraPrefab.LoadAndInstantiate();
            AddChild(_spectateCamera);
        }
        _spectateCamera.SetCameraToActive();
        _spectateCamera.SetTarget(target);
    }

    [Rpc(MultiplayerApi.RpcMode.Authority, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable, CallLocal = true)]
    private void RpcAnnounceNewPlayer(string playerName)
    {
        // Authority-only with CallLocal, so every peer, the host included, plays the login sound
        // and shows the chat line.
        _playerLoginSound.Get(this).Play();
        State.TextChat.AnnounceLocally(CoreState.TranslatedFromId(LocalizationTableIds.CHAT_ANNOUNCE_1, playerName));
    }

    [Rpc(MultiplayerApi.RpcMode.Authority, TransferMode = MultiplayerPeer.TransferModeEnum.Reliable, CallLocal = true)]
    private void RpcSpawnSeedDecal(int playerId, int decalId, Vector3 reverseNormal, Vector3 position, uint seedTypeId)
    {
        var seedTypeMaybe = ConfigServer.Instance.GetInstance<SeedType>(seedTypeId);
        // An unknown seed type uid logs an error and spawns nothing.
        if (seedTypeMaybe == null!)
        {
            LocalClient.Error($"Could not spawn seed type {seedTypeId}");
            return;
        }
        
        var decalInstance = _seedDecalScene.LoadAndInstantiate();
        decalInstance.Name = "Decal_" + decalId;
        var globalUp = Vector3.Up;
        // LookingAt needs a direction not parallel to the up vector. For a reverse normal of
        // (0,1,0) or (0,-1,0) the cross product is zero, so a fixed rotation of -π/2 about X is
        // used instead.
        if (!globalUp.Cross(reverseNormal).IsZeroApprox())
        {
            decalInstance.Transform = decalInstance.Transform.LookingAt(reverseNormal, globalUp);
        }
        else
        {
            decalInstance.Rotation = new Vector3(-Mathf.Pi / 2, 0, 0);
        }
        
        AddChild(decalInstance);
        // The position is set after AddChild, once the decal is in the tree.
        decalInstance.GlobalPosition = position;
        decalInstance.Setup(playerId, decalId, reverseNormal, seedTypeMaybe);
    }

    public async Task LoadLevel(BirdGameData.Core.Level level)
    {
        // The level id and bird population cap are set before loading, and the loading scrim stays
        // up until the scene has been polled out of progress.
        State.CurrentLevel = level.UidAsEnum();
        State.Debug.BirdPopulationCap = level.BirdPopulationCap;
            
        CoreState.LoadingStatus.AddLoadingScrimFlag("LoadingLevel");
        // Any previous level root is freed first; the new root replaces it when the callback runs.
        if (_levelInstanceRoot.IsValid())
        {
            _levelInstanceRoot.QueueFree();
        }

        var packedScene = level.Scene.CachedPackedScene;
        
        var loadingHandle = packedScene.LoadAndInstantiateAsync(mapInstance =>
        {
            // The callback adds the root, stores it and runs the culling pass; a root that is not
            // a LevelFunctional throws.
            if (mapInstance is not LevelFunctional levelRoot)
            {
                throw new Exception("Level is not a LevelFunctional, cannot instantiate!");
            }
            AddChild(levelRoot);
            _levelInstanceRoot = levelRoot;
            SetupCullList(levelRoot);
        });
        // Waits one frame, then polls once per frame. Any status other than InProgress, whether
        // loaded or failed, ends the wait and marks the level as loaded.
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        
        var status = loadingHandle.Poll();
        while (status == ResourceLoader.ThreadLoadStatus.InProgress)
        {
            await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
            status = loadingHandle.Poll();
        }
        CoreState.LoadingStatus.RemoveLoadingScrimFlag("LoadingLevel");
        _hasLoadedLevel = true;
    }

    private int LocalPlayerTotalStars()
    {
        var guidebook = CoreState.SerializedState.SaveFile.Guidebook;
        // Sums the obtained stars over the level's species: two species with 3 and 5 stars give 8.
        return GameConstants.AllBirdData.AllBirdSpeciesSortedForLevel(State.CurrentLevel)
            .Sum(b => guidebook.CountObtainedStarsForBird(b.UidAsEnum()));
    }
}
