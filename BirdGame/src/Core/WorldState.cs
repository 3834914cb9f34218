/*
 * Holds the per-session state of one game world: references taken from the save file (guidebook,
 * camera roll, film, recent guidebook photos), the bird AI client and server, player, chat and
 * progression objects, and the Godot viewport and camera used for projection and raycasts. Host
 * methods turn bird actions into commands broadcast through BirdAiServer, while client methods
 * send requests through BirdAiClient. Developing photos moves every shot from the film into the
 * camera roll, scores it against the guidebook, raises OnPhotosDeveloped and then clears the film.
 * Camera-dependent queries return null, false or nothing until SetWorldViewport has supplied a
 * viewport with a camera. Several actions only raise events, so nothing happens unless some other
 * object has subscribed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGame.Birds;
using BirdGame.BirdAi;
using BirdGame.Objects;
using BirdGame.Player;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using ExTween;
using Godot;
using Newtonsoft.Json;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Core
{
	public class WorldState
	{
		/// <summary>
		/// Film shots waiting to be developed, read from the save file at construction and emptied
		/// by DevelopPhotos.
		/// </summary>
		private readonly SerializedFilm _film;

		/// <summary>
		/// Per bird instance count of MarkBirdAsSeen calls; RateBirdsInView passes it on, so an
		/// instance never marked reports 0.
		/// </summary>
		private readonly Dictionary<BirdInstanceId, int> _seenBirds = new();

		/// <summary>
		/// Readiness signal released by StartGame.
		/// </summary>
		public readonly OnceReady OnGameStart = new();

		private readonly CameraRoll _cameraRoll;

		private readonly SerializedGuidebook _guidebook;

		/// <summary>
		/// Guidebook entries touched while developing photos, whether or not the entry itself
		/// changed.
		/// </summary>
		private readonly HashSet<GuidebookPhotoId> _recentGuidebookPhotos;
		private readonly Telemetry _telemetry;
		private LevelEnum _underlyingLevel;
		private Viewport _worldViewport;

		public WorldState(GameCoreState coreState, string humanReadableName)
		{
			// A fresh random id for each WorldState instance, printed with the readable name to
			// tell sessions apart in the log.
			WorldSessionId = Global.CleanRandom.NextUInt();
			LocalClient.Print($"World State generated for {humanReadableName} ({WorldSessionId})!");
			SpawnBag = new BirdSpawnBag();
			// Guidebook, camera roll, recent photo set, inventory and film all come from the same
			// save file, so scoring and developing act on that save file's objects.
			_guidebook = coreState.SerializedState.SaveFile.Guidebook;
			_cameraRoll = coreState.SerializedState.SaveFile.CameraRoll;
			_recentGuidebookPhotos = coreState.SerializedState.SaveFile.RecentlyAddedGuidebookPhotos;
			_telemetry = coreState.Telemetry;
			Hotbar = new Hotbar(coreState.SerializedState.SaveFile.Inventory);
			// The guidebook UI starts with a page count based on the StartingGuidebookPages
			// upgrade level in the inventory.
			GuidebookUiState = new GuidebookState(coreState.SerializedState.SaveFile.Guidebook,
				coreState.SerializedState.SaveFile.Inventory
					.GetUpgradeLevel(EquipmentUpgradeEnum.StartingGuidebookPages));
			_film = coreState.SerializedState.SaveFile.Film;
		}

		public Viewport TotalViewport { get; private set; }
		public uint WorldSessionId { get; }
		public LobbySettings LobbySettings { get; set; } = new();
		public BirdAiClient BirdAiClient { get; } = new();
		public LocalPlayerState LocalPlayerState { get; } = new();
		public RemoteHost Host { get; } = new();
		public PlayerList PlayerList { get; } = new();
		public BirdAiServer BirdAiServer { get; } = new();
		public WorldDebug Debug { get; } = new();
		public TextChat TextChat { get; } = new();
		public WorldProgress Progression { get; } = new();
		public GuidebookState GuidebookUiState { get; }
		public BirdSpawnBag SpawnBag { get; }
		public World3D World3D { get; private set; }
		public Hotbar Hotbar { get; }

		/// <summary>
		/// Changing the level also pushes that level's biome list to the guidebook UI and retargets
		/// the spawn bag, so both stay in step with the stored value.
		/// </summary>
		public LevelEnum CurrentLevel
		{
			get => _underlyingLevel;
			set
			{
				_underlyingLevel = value;
				GuidebookUiState.SetBiomes(_underlyingLevel.ReadOrDefault().Biomes);
				SpawnBag.SetLevel(_underlyingLevel);
			}
		}

		public bool IsHost { get; set; }

		public event Action<Viewport, ViewportType> ViewportWasSet;

		/// <summary>
		/// World3D and the viewport are stored before the event fires, so subscribers can already
		/// query the camera and raycast in their handlers.
		/// </summary>
		public void SetWorldViewport(Viewport worldViewport, World3D world3D)
		{
			World3D = world3D;
			_worldViewport = worldViewport;
			ViewportWasSet?.Invoke(worldViewport, ViewportType.World);
		}


		/// <summary>
		/// Develops every shot on the film: each goes into the camera roll, is scored against the
		/// guidebook and points of interest, and the results are handed to OnPhotosDeveloped unless
		/// skipCutscene is set.
		/// </summary>
		public void DevelopPhotos(bool skipCutscene = false)
		{
			// With an empty film nothing is raised and the film is not cleared.
			if (_film.PhotoCount() == 0)
			{
				LocalClient.Print("No photos");
				return;
			}

			// The Select lambda has side effects (camera roll, guidebook, telemetry); ToList
			// forces it to run for every photo before the film is cleared below.
			var result = _film.AllPhotos()
				.Select(photo =>
				{
					_cameraRoll.AddPhoto(photo);
					var scoredPhoto = new ScoredPhoto(photo);
					if (photo.CanAddToGuidebook) ScoreGuidebookBirdInPhoto(scoredPhoto);

					if (photo.PointsOfInterest.Count > 0) ScorePointsOfInterestInPhoto(scoredPhoto);

					return scoredPhoto;
				})
				.ToList();
			if (!skipCutscene) OnPhotosDeveloped?.Invoke(result);

			// The film is cleared whether or not the cutscene event was raised.
			_film.DebugClearEverything();
		}

		/// <summary>
		/// Every point of interest in the photo is flagged as recent, but telemetry and the
		/// guidebook photo are only sent or stored the first time that point of interest appears in
		/// the guidebook.
		/// </summary>
		private void ScorePointsOfInterestInPhoto(ScoredPhoto scoredPhoto)
		{
			foreach (var pointOfInterest in scoredPhoto.Photograph.PointsOfInterest)
			{
				var poi = pointOfInterest.Config;
				_recentGuidebookPhotos.Add(GuidebookPhotoId.PointOfInterest(poi));
				if (_guidebook.HasPointOfInterestPhoto(poi)) continue;
				_telemetry.Send(new TelemetryEventPointOfInterestAdded { PointOfInterest = poi });
				_guidebook.AddPointOfInterestPhoto(poi, scoredPhoto.Photograph);
			}
		}

		/// <summary>
		/// Compares the star count of this photo's guidebook bird with the stored entry for the
		/// same species and pose. A new photo replaces the entry only when it earns more stars, or
		/// when the slot is empty and the photo earns zero. Example: stored 2 stars, new 3, gives a
		/// delta of 1, a replaced entry and a telemetry event. New 2 against stored 3 leaves the
		/// guidebook untouched and records no change.
		/// </summary>
		private void ScoreGuidebookBirdInPhoto(ScoredPhoto scoredPhoto)
		{
			var guidebookBird = scoredPhoto.Photograph.GuidebookStarBird().GetValueOrDefault();
			var newSpecies = guidebookBird.Species;
			var newPose = guidebookBird.CalculateGuidebookPose();
			var previousBird = _guidebook.GetEntry(newSpecies, newPose);
			var newStars = scoredPhoto.CalculateOwnStarCount(false);
			var prevStars = 0;
			if (previousBird != null) prevStars = previousBird.Value.StarCount;

			// First pic of this bird
			if (previousBird == null && newStars == 0)
			{
				scoredPhoto.SetStarDelta(prevStars, newStars, 0);
				_guidebook.SetPhotoAndStarCount(newSpecies, newPose, scoredPhoto);
				_recentGuidebookPhotos.Add(
					GuidebookPhotoId.Bird(new GuidebookKey(newSpecies, newPose)));
				return;
			}

			// Ranking
			if (newStars > prevStars)
			{
				var deltaStars = Math.Max(newStars - prevStars, 0);
				scoredPhoto.SetStarDelta(prevStars, newStars, deltaStars);
				_guidebook.SetPhotoAndStarCount(newSpecies, newPose, scoredPhoto);
				_recentGuidebookPhotos.Add(
					GuidebookPhotoId.Bird(new GuidebookKey(newSpecies, newPose)));
				_telemetry.Send(new TelemetryEventStarsGained
				{
					GainedStars = deltaStars,
					GuidebookPhotoInfo = new GuidebookPhotoInfo
					{
						Pose = newPose,
						BirdSpecies = newSpecies,
						TotalStars = prevStars
					},
					IsFirstPhotoInSlot = previousBird == null
				});
				return;
			}

			// No improvement: the delta records old and new both as the stored count, and the
			// guidebook is left unchanged.
			scoredPhoto.SetStarDelta(prevStars, prevStars, 0);
		}

		public event Action<List<ScoredPhoto>> OnPhotosDeveloped;

		public void StartGame()
		{
			OnGameStart.BecomeReady();
		}

		/// <summary>
		///     Server definitive
		/// </summary>
		public int HostSpawnRandomBird()
		{
			// Returns -1 when the spawn bag offers no species; otherwise the id of the bird
			// spawned.
			var nextBird = SpawnBag.GetNextNormalBird();
			if (nextBird == null)
			{
				LocalClient.Error("Could not choose bird species to spawn");
				return -1;
			}

			return HostSpawnSpecificBird(nextBird.Value);
		}

		/// <summary>
		///     Server definitive
		/// </summary>
		public int HostSpawnSpecificBird(BirdSpeciesEnum species, Vector3? position = null,
			ShinyModifier shiny = ShinyModifier.GuaranteeNormal)
		{
			var nextBirdId = BirdAiServer.NextBirdId();
			// Any ShinyModifier value other than the two handled throws.
			var isShiny = shiny switch
			{
				ShinyModifier.GuaranteeShiny => true,
				ShinyModifier.GuaranteeNormal => false,
				_ => throw new ArgumentOutOfRangeException(nameof(shiny), shiny, null)
			};

			// Force non-shiny if settings block it
			if (!LobbySettings.EnableShinyBirds) isShiny = false;

			BirdAiServer.HostBroadcastCommand(new BirdSpawnCommand
			{
				Id = nextBirdId,
				Position = position ?? BirdAiServer.RandomSpawnPositionProvider.Value,
				IsShiny = isShiny,
				RandomSeed = Global.CleanRandom.NextInt(),
				ResourceUid = species
			});

			return nextBirdId;
		}

		/// <summary>
		/// The destination and seed are drawn before the brain lookup, and the migrate command is
		/// broadcast even when no brain exists for the id; only the spawn bag update depends on it.
		/// </summary>
		public void HostMigrateBird(int birdId)
		{
			var destination = BirdAiServer.RandomSpawnPositionProvider.Value;
			var randomSeed = Global.CleanRandom.NextInt();

			// Indicate to the bird bag that the bird migrated - this is so we don't accidentally spawn two
			// of this bird
			var birdToMigrate = BirdAiServer.GetBirdBrain(birdId);
			if (birdToMigrate != null) SpawnBag.OnBirdMigrated(birdToMigrate.Species);

			BirdAiServer.HostBroadcastCommand(new BirdMigrateCommand
			{
				Destination = destination,
				RandomSeed = randomSeed,
				Id = birdId
			});
		}

		public void HostMoveBirdToPosition(int birdId, Vector3 position)
		{
			BirdAiServer.HostBroadcastCommand(new BirdTravelThenDanceCommand
			{
				Id = birdId,
				RandomSeed = Global.CleanRandom.NextInt(),
				Destination = position
			});
		}

		public void HostRemoveBird(int birdId)
		{
			BirdAiServer.HostBroadcastCommand(new BirdDeleteCommand { Id = birdId });
		}

		/// <summary>
		/// Like the other host bird commands, the tweet carries its own seed drawn from
		/// Global.CleanRandom at send time.
		/// </summary>
		public void HostTweetBird(int birdId, float delay = 0f)
		{
			BirdAiServer.HostBroadcastCommand(new BirdTweetCommand
			{
				Id = birdId, RandomSeed = Global.CleanRandom.NextInt(), Delay = delay
			});
		}

		// Will return null if it can't project
		public Vector2? WorldToScreenPosition(Vector3 worldPoint, Vector2 screenScaleVector)
		{
			if (_worldViewport == null) return null;

			var camera = GetWorldCamera();
			if (camera == null) return null;

			return StaticWorldToScreenPosition(worldPoint, camera, screenScaleVector);
		}

		/// <summary>
		/// Projects a world point to viewport coordinates and divides each axis by
		/// screenScaleVector. Example: a projected X of 960 with a scale X of 2 gives 480.
		/// </summary>
		public static Vector2? StaticWorldToScreenPosition(Vector3 worldPoint, Camera3D camera,
			Vector2 screenScaleVector)
		{
			var cameraTransform = camera.GlobalTransform;
			// In camera space Godot cameras look down negative Z, so Z of 0 or more means the
			// point lies on or behind the camera plane, where projection would give a mirrored
			// position.
			if (cameraTransform.AffineInverse() * worldPoint is { Z: >= 0 }) return null;

			var projectedPosition = camera.UnprojectPosition(worldPoint);

			return new Vector2
			{
				X = projectedPosition.X / screenScaleVector.X,
				Y = projectedPosition.Y / screenScaleVector.Y
			};
		}

		/// <summary>
		///     Immediately changes direction
		/// </summary>
		public void HostSetBirdPose(int birdId, BirdDirection direction)
		{
			BirdAiServer.HostBroadcastCommand(
				new BirdPoseCommand { Id = birdId, Direction = direction });
		}

		public void HostSoarBirdToPosition(int birdId, Vector3 centerPosition, float radius = 10f)
		{
			BirdAiServer.HostBroadcastCommand(new BirdTravelThenSoarCommand
			{
				Id = birdId,
				RandomSeed = Global.CleanRandom.NextInt(),
				PathCenter = centerPosition,
				PathRadius = radius
			});
		}

		public void HostAttachBirdToPoint(int birdId, uint attachPoint)
		{
			BirdAiServer.HostBroadcastCommand(new BirdTravelThenAttachCommand
			{
				Id = birdId,
				RandomSeed = Global.CleanRandom.NextInt(),
				AttachPointId = attachPoint
			});
		}

		public void HostSendBirdToWander(int birdId, uint wanderZone)
		{
			BirdAiServer.HostBroadcastCommand(new BirdTravelThenWanderCommand
			{
				Id = birdId,
				RandomSeed = Global.CleanRandom.NextInt(),
				WanderZoneId = wanderZone
			});
		}

		public void HostSendBirdToTrunk(int birdId, uint trunk)
		{
			BirdAiServer.HostBroadcastCommand(new BirdTravelThenPeckCommand
			{
				Id = birdId,
				RandomSeed = Global.CleanRandom.NextInt(),
				TrunkId = trunk
			});
		}

		public void HostSendBirdToAnimatedHangout(int birdId, uint id)
		{
			BirdAiServer.HostBroadcastCommand(new BirdTravelToAnimatedHangout
			{
				Id = birdId,
				RandomSeed = Global.CleanRandom.NextInt(),
				HangoutId = id
			});
		}

		/// <summary>
		/// Picks a random point on the branch from the client's hangout registry and sends the bird
		/// there to dance. An unknown branch is logged; a branch with no random point returns
		/// without a log or a command.
		/// </summary>
		public void HostSendBirdToBranch(int birdId, uint branchId)
		{
			var branch = BirdAiClient.GetHangout<PerchBranch>(branchId);
			if (branch == null)
			{
				LocalClient.Error($"Could not find branch at id {branchId}");
				return;
			}

			var randomPoint = branch.GetRandomPoint(Global.CleanRandom);
			if (randomPoint == null) return;

			BirdAiServer.HostBroadcastCommand(new BirdTravelThenDanceCommand
			{
				Id = birdId,
				RandomSeed = Global.CleanRandom.NextInt(),
				Destination = randomPoint.Value
			});
		}

		/// <summary>
		/// Acts directly on the server's bird brain rather than broadcasting a command; an unknown
		/// hangout or bird is logged and ignored.
		/// </summary>
		public void HostForceJoinHangout(int birdId, uint hangoutId)
		{
			var hangout = BirdAiClient.GetHangout(hangoutId);
			var birdBrain = BirdAiServer.GetBirdBrain(birdId);
			if (hangout == null)
			{
				LocalClient.Error($"Unknown hangout {hangoutId}");
				return;
			}

			if (birdBrain == null)
			{
				LocalClient.Error($"No bird brain found at {birdId}");
				return;
			}

			birdBrain.JoinHangout(hangout);
		}

		/// <summary>
		/// Casts against the environment plus any extra masks while excluding every player's body,
		/// so players never block the ray. Returns null when no World3D is set or nothing is hit.
		/// </summary>
		public RaycastResult3D? RaycastWithWorldPlayerBlockers(Vector3 start, Vector3 offset,
			CollisionMask extraMasks = CollisionMask.None)
		{
			var world = World3D;
			if (world == null) return null;

			var exclusions = new Godot.Collections.Array<Rid>();
			exclusions.AddRange(PlayerList.AllPlayers().Select(a => a.GetRid()));
			var rayQuery = PhysicsRayQueryParameters3D.Create(start, start + offset,
				(uint) CollisionMask.Environment | (uint) extraMasks, exclusions);
			var raycast = new RaycastResult3D(world.DirectSpaceState.IntersectRay(rayQuery));

			if (!raycast.FoundSomething) return null;

			return raycast;
		}

		public bool HasLineOfSightToCamera(Vector3 globalPosition)
		{
			var world = World3D;
			var camera = GetWorldCamera();
			if (world == null || camera == null) return false;

			return HasLineOfSightToCameraStatic(globalPosition, world, camera);
		}

		/// <summary>
		/// Casts from the position towards the camera. Clear sight means nothing was hit, or the
		/// first hit is a PlayerController passing IsMultiplayerAuthoritySafe.
		/// </summary>
		public static bool HasLineOfSightToCameraStatic(Vector3 globalPosition, World3D world, Camera3D camera)
		{
			var rayQuery = PhysicsRayQueryParameters3D.Create(globalPosition, camera.GlobalPosition,
				(uint) CollisionMask.BlocksLineOfSight);
			var raycast = new RaycastResult3D(world.DirectSpaceState.IntersectRay(rayQuery));

			// If there is there is no object, we have line of sight
			if (!raycast.FoundSomething) return true;

			// If this is specifically about the player
			return raycast.FoundBody is PlayerController player && player.IsMultiplayerAuthoritySafe();
		}

		/// <summary>
		/// Returns the first body between camera and point, checked in order: a PlayerController
		/// passing IsMultiplayerAuthoritySafe, a PointOfInterest, then any PhysicsBody3D. A hit
		/// that is none of these is logged and gives null.
		/// </summary>
		public static PhysicsBody3D CastSightRayStatic(Vector3 globalPosition, World3D world, Camera3D camera,
			CollisionMask mask = CollisionMask.BlocksLineOfSight)
		{
			// Gotcha: You need to cast from the camera to the thing
			var rayQuery = PhysicsRayQueryParameters3D.Create(camera.GlobalPosition, globalPosition, (uint) mask);
			var raycast = new RaycastResult3D(world.DirectSpaceState.IntersectRay(rayQuery));
			if (!raycast.FoundSomething) return null;

			if (raycast.FoundBody is PlayerController player && player.IsMultiplayerAuthoritySafe()) return player;

			if (raycast.FoundBody is PointOfInterest poi) return poi;

			if (raycast.FoundBody is PhysicsBody3D other) return other;

			LocalClient.Error("Raycast found something but it wasn't a body");
			return null;
		}

		/// <summary>
		/// Yields nothing until both a world camera and World3D are available; otherwise rates
		/// every instantiated bird from the client.
		/// </summary>
		public IEnumerable<BirdDescriptionWrapper> RateBirdsInView(Rect2 frame,
			SaveFile saveFile, Vector2 screenSizeRatio)
		{
			var camera = GetWorldCamera();
			if (camera == null) yield break;

			if (World3D == null) yield break;

			foreach (var birdReading in RateBirdsStatic(frame, saveFile, camera, World3D, _seenBirds, screenSizeRatio,
				BirdAiClient.AllInstantiatedBirds()))
				yield return birdReading;
		}

		/// <summary>
		/// Yields at most one point of interest: whatever the centre-of-view ray hits first. The
		/// description marks it new when the save history has not yet seen it.
		/// </summary>
		public IEnumerable<PointOfInterestDescription> GetPointsOfInterestInView(SaveFile saveFile)
		{
			var camera = GetWorldCamera();
			if (camera == null) yield break;
			if (World3D == null) yield break;

			// Rotating Vector3.Forward by the camera basis gives the world-space view direction; a
			// point 1000 units along it sets the ray's end.
			var look = camera.GlobalTransform.Basis * Vector3.Forward;
			const int far = 1000;
			var hit = CastSightRayStatic(camera.GlobalPosition + look * far, World3D, camera,
				CollisionMask.BlocksLineOfSight | CollisionMask.IsPointOfInterest);
			if (hit is PointOfInterest poiHit)
				yield return new PointOfInterestDescription(poiHit.Config,
					!saveFile.History.HasSeenPointOfInterest(poiHit.Config));
		}

		public IEnumerable<PlayerController> GetPlayersInView()
		{
			var camera = GetWorldCamera();
			if (camera == null) yield break;
			if (World3D == null) yield break;

			var look = camera.GlobalTransform.Basis * Vector3.Forward;
			const int far = 1000;
			var hit = CastSightRayStatic(camera.GlobalPosition + look * far, World3D, camera);
			// Only another player's controller is yielded, never the local player.
			if (hit is PlayerController playerHit && !playerHit.IsLocalPlayer) yield return playerHit;
		}

		/// <summary>
		/// For each bird, projects the centre, head and feet locators; a bird is skipped if any is
		/// behind the camera, if none of the three falls inside the frame, or if its head sprite
		/// has no line of sight to the camera.
		/// </summary>
		public static IEnumerable<BirdDescriptionWrapper> RateBirdsStatic(Rect2 frame, SaveFile saveFile,
			Camera3D camera, World3D world, Dictionary<BirdInstanceId, int> seenBirds, Vector2 screenScaleVector,
			IEnumerable<IBird> birds)
		{
			foreach (var bird in birds)
			{
				var centerScreenPos = StaticWorldToScreenPosition(bird.Visuals.CenterLocatorGlobalPosition,
					camera, screenScaleVector);
				var headScreenPos =
					StaticWorldToScreenPosition(bird.Visuals.HeadLocatorGlobalPosition, camera, screenScaleVector);
				var feetScreenPos =
					StaticWorldToScreenPosition(bird.Visuals.FeetLocatorGlobalPosition, camera, screenScaleVector);

				if (headScreenPos == null || feetScreenPos == null || centerScreenPos == null) continue;

				var screenH = frame.Size.Y;
				// Both axes are divided by the frame height, so Y runs 0 to 1 and X to the aspect
				// ratio. Example: frame at (100, 50) of size 400 by 300, centre at (250, 200),
				// gives (0.5, 0.5).
				var centerPixelInFrame = (centerScreenPos.Value - frame.Position) / screenH;
				var feetPixelInFrame = (feetScreenPos.Value - frame.Position) / screenH;
				var headPixelInFrame = (headScreenPos.Value - frame.Position) / screenH;

				var areaProjectedToScreen =
					(frame.Contains(headScreenPos.Value) ? 1 : 0)
					+ (frame.Contains(feetScreenPos.Value) ? 1 : 0)
					+ (frame.Contains(centerScreenPos.Value) ? 1 : 0);
				// The sum is 0 to 3, so this skips only birds with none of the three points inside
				// the frame.
				if (areaProjectedToScreen / 3.0f <= 0) continue;

				if (!HasLineOfSightToCameraStatic(bird.Visuals.HeadSpriteGlobalPosition, world, camera)) continue;

				yield return new BirdDescriptionWrapper(new BirdDescription
				(
					BirdDescription.FormatVersion.CURRENT_VERSION,
					bird.Resource.UidAsEnum(),
					bird.Visuals.AnimationState,
					bird.IsFlying,
					bird.Visuals.CenterLocatorGlobalPosition,
					saveFile.History.NumberOfBirdSightings(bird.Resource) == 0,
					bird.Visuals.Pose,
					bird.IsShiny,
					bird.IsShiny && saveFile.History.NumberOfShinyBirdSightings(bird.Resource) == 0,
					centerPixelInFrame,
					feetPixelInFrame,
					headPixelInFrame,
					bird.InstanceId,
					seenBirds.GetValueOrDefault(bird.InstanceId),
					saveFile.Guidebook.HasAtLeastOnePhotoForBird(bird.Resource.UidAsEnum())
				));
			}
		}

		/// <summary>
		/// Client commands go to BirdAiClient as requests, carrying the local player's id and feet
		/// position.
		/// </summary>
		public void ClientBlowWhistle(BirdSpecies species)
		{
			BirdAiClient.ClientRequestCommand(new BlowWhistleCommand
			{
				GlobalPosition = LocalPlayerState.FeetPosition.Value,
				SpeciesId = species.Uid(),
				PlayerId = LocalPlayerState.PlayerId,
				RandomSeed = Global.CleanRandom.NextInt()
			});
		}

		public void ClientThrowSeed(Vector3 position, Vector3 direction, uint seedId)
		{
			BirdAiClient.ClientRequestCommand(new ThrowSeedCommand
			{
				Position = position,
				RandomSeed = Global.CleanRandom.NextInt(),
				Direction = direction,
				SeedTypeId = seedId,
				PlayerId = LocalPlayerState.PlayerId
			});
		}

		public void ClientOpenGate(BiomeEnum biome)
		{
			BirdAiClient.ClientRequestCommand(new OpenGateCommand
			{
				Biome = biome,
				IsQuiet = false
			});
		}

		/// <summary>
		/// Only raises SpawnNodeRequested; with no subscriber the node is not spawned.
		/// </summary>
		public void ClientSpawnNode(Node node, Vector3 position)
		{
			SpawnNodeRequested?.Invoke(node, position);
		}

		public event Action<Node, Vector3> SpawnNodeRequested;

		/// <summary>
		/// Debug dump of the spawn bag and live birds. Rarity counts are summed per rarity and
		/// printed in ascending ScoreValue order; example: 30 and 10 give 75% and 25%.
		/// </summary>
		public void PrintBirdInfo()
		{
			var rarities = new Dictionary<RarityEnum, int>();
			var totalRarities = 0;
			foreach (var (rarity, count) in SpawnBag.CountsPerRarity())
			{
				// TryAdd then += lets the same rarity appear more than once in the bag counts and
				// still be summed.
				rarities.TryAdd(rarity, 0);
				rarities[rarity] += count;
				totalRarities += count;
			}

			var raritySortOrder = rarities.Keys.ToList();
			raritySortOrder.Sort((a, b) => a.ReadOrDefault().ScoreValue.CompareTo(b.ReadOrDefault().ScoreValue));

			LocalClient.Print("Spawn Bag Rarities:");
			foreach (var rarity in raritySortOrder)
			{
				var count = rarities[rarity];
				LocalClient.Print(rarity.ReadOrDefault().RarityNameLocalized.TranslatedWithFallbackLocale(), ": ",
					count + " (" + (100 * count / (float) totalRarities) + "%)");
			}

			LocalClient.Print("AI Client Rarities:");
			var all = BirdAiClient.AllInstantiatedBirds(false).ToList();
			foreach (var rarity in raritySortOrder)
			{
				var count = all.Where(a => a.Resource.Rarity == rarity).ToList().Count;
				LocalClient.Print(rarity.ReadOrDefault().RarityNameLocalized.TranslatedWithFallbackLocale(), ": ",
					$"{count} ({100 * count / (float) all.Count}%)");
			}

			LocalClient.Print("AI Client Biomes (preferred biomes):");
			var levelBiomes = CurrentLevel.ReadOrDefault().Biomes;
			foreach (BiomeEnum biome in levelBiomes)
			{
				// A bird with several preferred biomes counts towards each, so these percentages
				// can sum past 100.
				var bs = all.Where(a => a.Resource.PreferredBiomes.Contains(biome)).ToList();
				LocalClient.Print(biome.ReadOrDefault().BiomeNameLocalized.TranslatedWithFallbackLocale(), ": ",
					$"{bs.Count} ({100f * ((float) bs.Count / (float) all.Count)}%");
			}

			LocalClient.Print("AI Client Biomes (where birds currently are):");
			var groups = new Dictionary<string, int>();
			foreach (var bird in all)
			{
				// Birds neither Normal nor running their first command stay under "??".
				var s = "??";
				if (bird.SpawnStatus == Bird.SpawnStatusEnum.Normal)
				{
					var groupsForPoint = BirdAiClient.GetBiomesOfPoint(bird.GlobalPosition);
					// Distinct then Sort gives one stable label per biome set, so birds standing
					// in the same biomes share a group.
					var biomesAtPoint = groupsForPoint.Distinct().ToList();
					if (biomesAtPoint.Count == 0)
					{
						s = "*Wildcard";
					}
					else
					{
						biomesAtPoint.Sort();
						s = string.Join(", ",
							biomesAtPoint.Select(a => a.ReadOrDefault().BiomeNameLocalized.TranslatedWithFallbackLocale()));
					}
				}
				else if (bird.SpawnStatus == Bird.SpawnStatusEnum.IsRunningFirstCommand)
				{
					s = "*Flying in";
				}

				groups.TryAdd(s, 0);
				groups[s]++;
			}

			var groupsToSort = groups.Keys.ToList();
			groupsToSort.Sort();
			foreach (var s in groupsToSort)
				LocalClient.Print(s, ": ", groups[s]);

			LocalClient.Print("AI Client Wildcard Birds:");
			// This filter only excludes birds still flying in, so birds of any other status with
			// no biome at their position are listed.
			foreach (var bird in all.Where(bird =>
				         bird.SpawnStatus != Bird.SpawnStatusEnum.IsRunningFirstCommand &&
				         BirdAiClient.GetBiomesOfPoint(bird.GlobalPosition).Distinct().ToList().Count == 0))
				LocalClient.Print(bird.Name, " ", string.Join(", ", bird.Resource.PreferredBiomes));
		}

		public void MarkBirdAsSeen(BirdInstanceId birdInstanceId)
		{
			_seenBirds.TryAdd(birdInstanceId, 0);
			_seenBirds[birdInstanceId]++;
		}

		public void SetFarPlane(float farPlaneValue)
		{
			var camera = GetWorldCamera();
			if (camera != null) camera.Far = farPlaneValue;
		}

		public Camera3D GetWorldCamera()
		{
			return _worldViewport?.GetCamera3D();
		}

		public void AddPooled3DSoundPlayer(SoundIntervalPlayer player)
		{
			RequestAddPooled3DSoundPlayer?.Invoke(player);
		}

		public event Action<SoundIntervalPlayer> RequestAddPooled3DSoundPlayer;

		/// <summary>
		/// Serializes the command to bytes and hands peer id, command type and bytes to the
		/// subscriber; nothing is sent without one.
		/// </summary>
		public void HostSendCommandToPeer<T>(long peerId, T command) where T : unmanaged, IWorldCommand
		{
			var commandBytes = command.ToBytes();
			SendCommandPacketToPeerRequested?.Invoke(peerId, command.CommandType(), commandBytes);
		}

		public event Action<long, WorldCommandType, byte[]> SendCommandPacketToPeerRequested;

		public void SetTotalViewport(Viewport totalViewport)
		{
			TotalViewport = totalViewport;
		}

		/// <summary>
		/// The lobby's EnableShinyBirds setting can still turn this bird normal.
		/// </summary>
		public void HostSpawnNextShiny()
		{
			HostSpawnSpecificBird(SpawnBag.GetNextShinyBird(), null, ShinyModifier.GuaranteeShiny);
		}

		public void PlayErrorSound()
		{
			PlayErrorSoundRequested?.Invoke();
		}

		public event Action PlayErrorSoundRequested;

		public readonly record struct SizeAndScaleRating(float SizeRating, float CenterRating);
	}
}
