/*
 * Lists joinable Steam lobbies in a five-column grid and starts a join when a lobby's button is
 * pressed. Refresh gathers friends' lobbies and the requested public lobbies into KnownLobby
 * entries and asks Steam for each lobby's data. Rows appear only when the LobbyDataUpdated handler
 * hears back for a lobby. Lobbies found invalid in that handler are queued, then removed and
 * hidden on the next AfterProcess. UpdateErrorState shows a loading or no-lobbies message whenever
 * no known lobby has data yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BirdGame.Core;
using BirdGameData.Core;
using BirdGameData.Serialization;
using GodotSteam;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class JoinGamePopup : PopupController
{
    private readonly CachedNode<Label> _errorMessage = new("PanelContainer/VBoxContainer/MainContent/ErrorMessage");
    private readonly CachedNode<GridContainer> _grid = new("PanelContainer/VBoxContainer/MainContent/Scroll/GridContainer");
    /// <summary>
    /// Holds lobbies flagged inside OnLobbyDataUpdated; they are removed from _knownLobbies later
    /// in AfterProcess because the handler is still iterating _knownLobbies at that point.
    /// </summary>
    private readonly List<KnownLobby> _invalidLobbies = [];
    private readonly List<KnownLobby> _knownLobbies = [];
    private readonly CachedNode<Button> _refreshButton = new("PanelContainer/VBoxContainer/MainContent/RefreshAndCancelButtons/RefreshButton");

    private static readonly CachedResource<StyleBox> _styleBoxGreenNormal = new("res://NormalButtonGreen.tres");
    private static readonly CachedResource<StyleBox> _styleBoxGreenHovered = new("res://NormalButtonGreenHovered.tres");
    private static readonly CachedResource<AtlasTexture> _voiceAtlasTexture = new("res://Art/UI/VoiceIconAtlas.tres");
    private static readonly CachedResource<Texture2D> _iconNo = new("res://Art/UI/IconNoWhite.png");


    /// <summary>
    /// Makes AfterProcess run its automatic Refresh only once per popup instance, on the first
    /// frame the public lobby list is available.
    /// </summary>
    private bool _hasDoneAutomaticRefresh;

    private GridContainer Grid => _grid.Get(this);

    public override void _Ready()
    {
        // Asks for the public list early so it may already be there when AfterProcess first checks
        // HasLobbiesResponse; ClearEverything then puts the header row in place.
        SteamWrapper.Instance.StartRequestLobbies();
        
        _refreshButton.Get(this).Pressed += Refresh;
        ClearEverything();
    }

    private void AddHeaderRow()
    {
        // Five columns match the five cells each KnownLobby adds, in the same order as these
        // headers, so every lobby fills exactly one row.
        Grid.Columns = 5;
        Grid.AddChild(new Label {Text = CoreState.TranslatedFromId(LocalizationTableIds.popup_lobby_headers), SizeFlagsHorizontal = SizeFlags.ExpandFill});
        Grid.AddChild(new Label {Text = CoreState.TranslatedFromId(LocalizationTableIds.ping), CustomMinimumSize = new Vector2(80, 0)});
        Grid.AddChild(new Label {Text = CoreState.TranslatedFromId(LocalizationTableIds.player_count), CustomMinimumSize = new Vector2(110, 0)});
        Grid.AddChild(new Label {Text = CoreState.TranslatedFromId(LocalizationTableIds.voice_chat), CustomMinimumSize = new Vector2(110, 0)});
        Grid.AddChild(new Label {Text = CoreState.TranslatedFromId(LocalizationTableIds.progression), CustomMinimumSize = new Vector2(110, 0)});
    }

    private IEnumerable<ulong> GetLobbiesFromFriendsList()
    {
        // Only friends with the Immediate flag are checked; each friend currently in a lobby
        // yields that lobby's id.
        FriendFlag flags = FriendFlag.Immediate;
        int friendCount = Steam.GetFriendCount(flags);
        for (int i = 0; i < friendCount; i++)
        {
            ulong friendSteamId = Steam.GetFriendByIndex(i, flags);
            ulong? lobbyId = SteamWrapper.Instance.GetFriendLobbyId(friendSteamId);
            if (lobbyId != null)
            {
                yield return lobbyId.Value;
            }
        }
    }

    private IEnumerable<ulong> GetPublicLobbies()
    {
        return SteamWrapper.Instance.GetRequestedLobbies();
    }
    
    private readonly record struct LobbyIdAndRelationship(ulong Id, LobbyRelationship Relationship);

    private enum LobbyRelationship
    {
        Friend,
        Public,
    }

    /// <summary>
    /// For example, friend lobbies {5, 7} and public lobbies [7, 9] yield 5 and 7 as Friend and 9
    /// as Public.
    /// </summary>
    private IEnumerable<LobbyIdAndRelationship> GetAllLobbiesAvailableToMe()
    {
        // Friends lobbies come before public lobbies. A lobby found among the friends lobbies is not listed again as public.
        // Show the friends lobbies on top, with a special highlight.
        HashSet<ulong> friendLobbies = GetLobbiesFromFriendsList().ToHashSet();
        foreach (ulong id in friendLobbies)
        {
            yield return new LobbyIdAndRelationship(id, LobbyRelationship.Friend);
        }
        foreach (ulong id in GetPublicLobbies())
        {
            if (friendLobbies.Contains(id))
            {
                continue;
            }
            yield return new LobbyIdAndRelationship(id, LobbyRelationship.Public);
        }
    }

    private void Refresh()
    {
        // Clearing first drops every KnownLobby and queues all grid cells for freeing, so a
        // refresh rebuilds the list from scratch.
        ClearEverything();
        
        if (!SteamWrapper.Instance.IsInitialized)
        {
            ShowErrorMessage(CoreState.Translated("error_cannot_connect_to_steam"));
            return;
        }

        foreach ((ulong id, LobbyRelationship relationship) in GetAllLobbiesAvailableToMe())
        {
            SteamWrapper.Instance.PollLobbyData(id);
            // A new entry has not heard back yet, so no row is created here; the row appears once
            // OnLobbyDataUpdated reports this id.
            KnownLobby knownLobby = new(new(id, relationship));
            SteamLobbySnapshot? snapshot = knownLobby.DataIfAvailable();
            if (snapshot.MatchesLocalVersion() || snapshot == null)
                _knownLobbies.Add(knownLobby);
        }
        UpdateErrorState();
        // Requests the public list again, so the next Refresh sees newer lobbies.
        SteamWrapper.Instance.StartRequestLobbies();
    }

    private void ShowErrorMessage(TranslatedString message)
    {
        _errorMessage.Get(this).Visible = true;
        _errorMessage.Get(this).Text = message;
        _errorMessage.Get(this).AutowrapMode = TextServer.AutowrapMode.WordSmart;
        _errorMessage.Get(this).HorizontalAlignment = HorizontalAlignment.Center;
    }

    private void ClearEverything()
    {
        _errorMessage.Get(this).Visible = false;

        _knownLobbies.Clear();
        Grid.QueueFreeAllChildren();

        AddHeaderRow();
    }
    
    /// <summary>
    /// Owns the grid cells for one lobby; the cells stay null until the first data response
    /// arrives, and are created at most once.
    /// </summary>
    record KnownLobby(LobbyIdAndRelationship LobbyIdAndRelationship)
    {
        private Button? _button;
        private bool _hasCreatedNodes;
        private Label? _pingLabel;
        private Label? _playerCountLabel;
        private Label? _progressionLabel;
        private TextureRect? _voiceIcon;

        public bool HasHeardBackOnce { get; set; }

        public bool CanGetData() => HasHeardBackOnce;

        /// <summary>
        /// Yields in the same column order as the header row; entries may be null before
        /// CreateNodes has run.
        /// </summary>
        public IEnumerable<Control?> AllNodes()
        {
            yield return _button;
            yield return _pingLabel;
            yield return _playerCountLabel;
            yield return _voiceIcon;
            yield return _progressionLabel;
        }

        /// <summary>
        /// Rows are appended when each lobby first answers, so the grid order follows the order of
        /// responses, not the order Refresh found the lobbies in.
        /// </summary>
        public void CreateNodes(JoinGamePopup parentPopup)
        {
            if (!CanGetData()) return;
            if (_hasCreatedNodes) return;
            _hasCreatedNodes = true;
            _button = new Button
            {
                SizeFlagsHorizontal = SizeFlags.ExpandFill,
                AutowrapMode = TextServer.AutowrapMode.WordSmart
            };
            // Friend lobbies get the green style boxes so they stand out from public ones.
            if (LobbyIdAndRelationship.Relationship == LobbyRelationship.Friend)
            {
                _button.AddThemeStyleboxOverride("normal", _styleBoxGreenNormal.GetOrLoadOrNull());
                _button.AddThemeStyleboxOverride("hover", _styleBoxGreenHovered.GetOrLoadOrNull());
            }
            _button.Pressed += Join;
            parentPopup.Grid.AddChild(_button);

            _pingLabel = new Label();
            parentPopup.Grid.AddChild(_pingLabel);
            _playerCountLabel = new Label();
            parentPopup.Grid.AddChild(_playerCountLabel);
            _voiceIcon = new TextureRect
            {
                StretchMode = TextureRect.StretchModeEnum.KeepAspectCentered,
                ExpandMode = TextureRect.ExpandModeEnum.IgnoreSize,
            };
            parentPopup.Grid.AddChild(_voiceIcon);
            _progressionLabel = new Label();
            parentPopup.Grid.AddChild(_progressionLabel);
        }

        void Join()
        {
            SteamWrapper.Instance.StartJoinLobby(LobbyIdAndRelationship.Id);
        }

        public void CreateOrUpdateNodes(JoinGamePopup parentPopup, GameCoreState coreState)
        {
            if (!_hasCreatedNodes)
            {
                CreateNodes(parentPopup);
            }
            UpdateNodes(coreState);
        }

        public void HideRow()
        {
            // IsValid guards against cells that were never created or that ClearEverything has
            // already freed.
            foreach (Control? child in AllNodes())
            {
                if (child.IsValid())
                {
                    child.Visible = false;
                }
            }
        }

        /// <summary>
        /// Returns null until the lobby has heard back at least once, whatever Steam holds.
        /// </summary>
        public SteamLobbySnapshot? DataIfAvailable()
        {
            if (!CanGetData()) return null;

            return SteamWrapper.Instance.GetLobbySnapshot(LobbyIdAndRelationship.Id);
        }

        void UpdateNodes(GameCoreState coreState)
        {
            if (!CanGetData()) return;
            
            SteamLobbySnapshot? snapshot = SteamWrapper.Instance.GetLobbySnapshot(LobbyIdAndRelationship.Id);
            if (snapshot == null) return;

            if (_button != null)
            {
                string lobbyOwnerName = snapshot.OwnerName;
                // Steam can sometimes give us empty names.
                if (string.IsNullOrWhiteSpace(lobbyOwnerName))
                {
                    // A blank or whitespace owner name is shown as "???" so the button never has
                    // an empty owner.
                    lobbyOwnerName = "???";
                }
                _button.Text = coreState.TranslatedFromId(LocalizationTableIds.lobby_created_by_x_button, lobbyOwnerName);
            }
            if (_playerCountLabel != null)
            {
                _playerCountLabel.Text = snapshot.PlayerCount.ToString();
            }

            string pingString = snapshot.EstimatedPing.ToString();
            // A negative ping estimate is shown as "?" instead of the number; for example -1
            // becomes "?" while 40 stays "40".
            if (snapshot is {EstimatedPing: < 0})
            {
                // Invalid!
                pingString = "?";
            }
            
            if (_pingLabel != null)
            {
                _pingLabel.Text = pingString;
            }

            if (_voiceIcon != null)
            {
				if (snapshot.LobbySettings.EnableVoiceChat)
				{
                    _voiceIcon.Texture = _voiceAtlasTexture.GetOrLoadOrNull();
				}
				else
				{
                    _voiceIcon.Texture = _iconNo.GetOrLoadOrNull();
				}
			}

            if (_progressionLabel != null)
            {
                _progressionLabel.Text = coreState.Translated(snapshot.LobbySettings.BiomeProgressionMode.GetNameAndDescriptionKeys().Name);
            }
        }
    }
    
    private void UpdateErrorState()
    {
        // Set when at least one known lobby has data to show; any such lobby hides the message.
        bool isAnyLobbyDone = false;
        // Pending while the public list has not arrived, or while any lobby has not heard back.
        bool isStillPendingLobbies = !SteamWrapper.Instance.HasLobbiesResponse;
        foreach (KnownLobby lobby in _knownLobbies)
        {
            if (!lobby.HasHeardBackOnce)
            {
                isStillPendingLobbies = true;
            }

            if (lobby.CanGetData())
            {
                isAnyLobbyDone = true;
            }
        }
        // With no lobby data yet, the message reads "loading" while anything is outstanding,
        // otherwise "no lobbies found"; for example an empty list after the public response gives
        // the second.
        if (!isAnyLobbyDone)
        {
            if (isStillPendingLobbies)
            {
                ShowErrorMessage(CoreState.Translated("loading"));
            }
            else
            {
                ShowErrorMessage(CoreState.Translated("error.no_lobbies_found"));
            }
            return;
        }
        HideErrorMessage();
    }

    private void HideErrorMessage()
    {
        _errorMessage.Get(this).Visible = false;
    }

    protected override void OnPopupOpened()
    {
        // subscribe
        SteamWrapper.Instance.LobbyDataUpdated += OnLobbyDataUpdated;
    }

    protected override void OnPopupClosed()
    {
        // unsubscribe
        SteamWrapper.Instance.LobbyDataUpdated -= OnLobbyDataUpdated;
    }

    public override void AfterProcess(double delta)
    {
        if (SteamWrapper.Instance.HasLobbiesResponse && !_hasDoneAutomaticRefresh)
        {
            Refresh();
            _hasDoneAutomaticRefresh = true;
        }

        // Runs every frame so the message switches from loading to hidden or to no-lobbies as
        // responses arrive.
        UpdateErrorState();
        
        // Removal happens here rather than in the handler; a lobby queued twice is harmless
        // because Remove and HideRow tolerate repeats.
        foreach (KnownLobby invalid in _invalidLobbies)
        {
            _knownLobbies.Remove(invalid);
            invalid.HideRow();
        }
        _invalidLobbies.Clear();
    }

    public override Control? GetDefaultFocusNode()
    {
        return this.FindInDescendants<Button>();
    }

    void OnLobbyDataUpdated(ulong lobbyId)
    {
        foreach (KnownLobby knownLobby in _knownLobbies)
        {
            if (knownLobby.LobbyIdAndRelationship.Id != lobbyId) continue;
            // Must be set before CreateOrUpdateNodes, since both CreateNodes and UpdateNodes
            // return early until the lobby has heard back.
            knownLobby.HasHeardBackOnce = true;
            knownLobby.CreateOrUpdateNodes(this, CoreState);
            bool isInvalidSettings = true;
            SteamLobbySnapshot? snapshot = knownLobby.DataIfAvailable();
            if (snapshot != null)
            {
                bool isOfflineMode = snapshot.LobbySettings.LobbyMode == LobbyMode.Offline;
                bool wasCreatedByFriend = knownLobby.LobbyIdAndRelationship.Relationship == LobbyRelationship.Friend;
                // An Offline-mode lobby is kept only when it was reached through a friend; for
                // example Offline with Public relationship is flagged invalid, while Offline with
                // Friend is kept.
                isInvalidSettings = isOfflineMode && !wasCreatedByFriend;
            }
            else
            {
                // Logged when Steam signalled an update for this id but returned no snapshot; the
                // lobby keeps the invalid default set just above.
                LocalClient.Error("We heard back from the lobby but couldn't get data on it for some reason?");
            }
            if (!snapshot.MatchesLocalVersion() || isInvalidSettings)
                _invalidLobbies.Add(knownLobby);
        }
    }
}
