/*
 * Gate that locks a biome behind a star count. It shows the biome name and required stars, and
 * allows interaction once the players' held stars reach the requirement. On interaction it asks
 * the world state to open the gate and plays the lock animation. When the world's progression
 * reports this biome unlocked, the gate swaps its meshes' material and stops blocking or detecting
 * players.
 */
using BirdGame.Player;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;
using BirdGame.Core;

namespace BirdGame.Objects
{
    public partial class BiomeGate : Node3D, IPlayerInteractable
    {
        /// <summary>
        /// Biome this gate guards, set in the editor; used both to look up its star requirement and
        /// to filter unlock events.
        /// </summary>
        [Export] private BiomeEnum _biomeEnum;

        private readonly CachedNode<AnimationPlayer> _animationPlayer = new("StarLock/AnimationPlayer");
        private readonly ParentCore _core = new();
        private readonly CachedNode<Area3D> _interactDistanceVolume = new("InteractDistanceVolume");
        private readonly CachedNode<StaticBody3D> _staticBody = new("StaticBody3D");
        private readonly CachedResource<Texture2D> _starImage = new("res://Art/Player/Book/StarWithOutline.png");
        private readonly ParentWorldOwner _worldOwner = new();

        /// <summary>
        /// Resolved through _worldOwner on every access; every star, player and progression query
        /// below goes through it.
        /// </summary>
        private WorldState State => _worldOwner.State(this);
        private Area3D InteractDistanceVolume => _interactDistanceVolume.Get(this);
        private GameCoreState CoreState => _core.State(this);

        public void AppendDisplayName(RichTextLabel label)
        {
            // The label ends up with the localized biome name, a newline, the required star count
            // and then the star icon.
            var biomeName = _biomeEnum.ReadOrDefault().BiomeNameLocalized;
            label.AppendText(CoreState.TranslatedFromId(LocalizationTableIds.Levels, biomeName));
            label.AppendText(BirdGameData.Core.TranslatedString.Newline);
            label.AppendText(new BirdGameData.Core.TranslatedString(RequiredStarCount().ToString()));
            AddStar(label);

        }

        public void OnInteract()
        {
            // Only the request goes to the world state; the lock animation plays locally at once.
            State.ClientOpenGate(_biomeEnum);
            _animationPlayer.Get(this).Play("LockAction");
        }

        public void AppendNonInteractiveMessage(RichTextLabel label)
        {
            // The individual message is the default and is kept for a single player; with more
            // than one player the progression mode picks the id, and any other mode leaves the
            // default.
            var stringId = LocalizationTableIds.UI_StarsRequired_BiomeUnlock_Individual;
            if (State.PlayerList.PlayerCount() > 1)
            {
                if (State.LobbySettings.BiomeProgressionMode == BirdGameData.Serialization.BiomeProgressionMode.Individual)
                {
                    stringId = LocalizationTableIds.UI_StarsRequired_BiomeUnlock_Team;
                }
                                
                if (State.LobbySettings.BiomeProgressionMode == BirdGameData.Serialization.BiomeProgressionMode.Group)
                {
                    stringId = LocalizationTableIds.UI_StarsRequired_BiomeUnlock_Group;
                }
            }

            var requiredStars = RequiredStarCount();
            var heldStars = HeldStars();
            // The required count is passed to the localized text, and the held and required counts
            // fill the second line.
            label.AddText(CoreState.TranslatedFromId(stringId, requiredStars));

            label.AddText(BirdGameData.Core.TranslatedString.Newline);
            label.AddText(CoreState.TranslatedFromId(LocalizationTableIds.UI_StarsHeldCount_Total, heldStars, requiredStars));
            AddStar(label);
        }

        public bool CanInteract()
        {
            // Equal counts are enough, so a gate needing 10 stars opens with exactly 10 held.
            return HeldStars() >= RequiredStarCount();
        }

        private int HeldStars()
        {
            // By default the stars of all players are summed; in Group mode the lowest single
            // player's count is used instead, so players holding 4, 9 and 6 count as 19, or as 4
            // in Group mode.
            var heldStars = State.PlayerList.GetTotalStarsOfAllPlayers();
            
            if (State.LobbySettings.BiomeProgressionMode == BirdGameData.Serialization.BiomeProgressionMode.Group)
            {
                heldStars = State.PlayerList.GetSmallestStarCountOfAllPlayers();
            }

            return heldStars;
        }

        private void AddStar(RichTextLabel label)
        {
            label.AddImage(_starImage.GetOrLoad(), 48);
        }

        private int RequiredStarCount()
        {
            // Base requirement comes from the current level's progression data for this biome.
            var baseStarCount = State.CurrentLevel.ReadOrDefault().Progression.ReadOrDefault().GetStarRequirementForBiome(_biomeEnum);

            if (State.LobbySettings.BiomeProgressionMode == BirdGameData.Serialization.BiomeProgressionMode.Individual)
            {
                // The cast truncates baseStarCount times 0.75 before it is multiplied by the extra
                // player count: base 10 with 3 players gives 10 + 7 * 2 = 24, and a single player
                // gets 10 + 7 * 0 = 10.
                return baseStarCount + (int)(baseStarCount * 0.75f) * (State.PlayerList.PlayerCount() - 1);
            }
            
            return baseStarCount;
        }

        public override void _EnterTree()
        {
            // Subscribed on entering the tree and removed in _ExitTree, so a gate taken out of the
            // tree gets no further unlock events.
            State.Progression.BiomeUnlocked += OnBiomeUnlocked;
        }

        private void OnBiomeUnlocked(BiomeEnum unlockedBiome, bool isQuiet)
        {
            // Every gate hears every unlock; only the one for this gate's biome changes anything.
            if (_biomeEnum != unlockedBiome)
                return;

            var shaderMaterial = State.Progression.GetShaderMaterialForBiome(unlockedBiome);
            foreach(var node in this.GetAllDescendants())
                if (node is MeshInstance3D meshInstance3D)
                    meshInstance3D.SetMaterialOverride(shaderMaterial);

            // With collision layer 0 the gate no longer blocks bodies, and with monitoring off it
            // stops updating the nearest interactable.
            _staticBody.Get(this).CollisionLayer = 0;
            InteractDistanceVolume.Monitoring = false;
        }

        public override void _ExitTree()
        {
            State.Progression.BiomeUnlocked -= OnBiomeUnlocked;
        }

        public override void _Ready()
        {
            InteractDistanceVolume.Monitoring = true;
            InteractDistanceVolume.BodyEntered += OnBodyEntered;
            InteractDistanceVolume.BodyExited += OnBodyExited;
        }

        private void OnBodyEntered(Node3D body)
        {
            // Only player bodies for which IsMultiplayerAuthoritySafe returns true register the
            // gate, so other players' characters do not change the local player's nearest
            // interactable.
            if(body is PlayerController playerController && playerController.IsMultiplayerAuthoritySafe())
            {
                State.LocalPlayerState.SetNearestInteractable(this);
            }
        }

        private void OnBodyExited(Node3D body)
        {
            if(body is PlayerController playerController && playerController.IsMultiplayerAuthoritySafe())
            {
                State.LocalPlayerState.ClearNearestInteractable(this);
            }
        }
    }
}
