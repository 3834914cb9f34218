using System;
using System.Linq;
using BirdGame.UI;
using BirdGameData.Core;
using BirdGameData.Serialization;
using BirdGameData.Telemetry;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using WelteVikCore.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.Core;

/// <summary>
/// The root of every game node. It loads the configs, starts Steam and owns the GameCoreState
/// that every node below finds through ParentCore. Its children are the current screen (the main
/// menu or a GameScreen), the popup container, the developer console and the thumbnail generator.
/// </summary>
public partial class GameCore : Node
{
    private readonly CachedPackedScene<MainMenuScreen> _mainMenuScene = new("res://Scenes/MainMenuScreen.tscn");
    private readonly CachedPackedScene<GameScreen> _gameScreenScene = new("res://Scenes/GameScreen.tscn");
    private readonly CachedPackedScene<ErrorPopup> _errorPopup = new("res://Scenes/UI/ErrorPopup.tscn");
    private readonly CachedPackedScene<TelemetryModal> _telemetryModal = new("res://Scenes/UI/TelemetryModal.tscn");

    private readonly CachedNode<PopupContainer> _popupContainer = new("PopupContainer");
    private readonly CachedNode<DeveloperConsole> _developerConsole = new("DeveloperConsole");
    private readonly CachedNode<ThumbnailGenerator> _thumbnailGenerator = new("ThumbnailGenerator");

    private static readonly StringName[] DirectionalActions =
        [StringNameCache.UiUp, StringNameCache.UiDown, StringNameCache.UiLeft, StringNameCache.UiRight];

    /// <summary>
    /// The main menu or the game screen.
    /// </summary>
    private Node? _screen;

    public GameCoreState State { get; private set; } = null!;

    public override void _EnterTree()
    {
        // Configs and Steam come first: the state reads both while it is built, and the children
        // subscribe to the state in their own _EnterTree, which runs after this one.
        GameConstants.PopulateConfigServer(false);
        SteamWrapper.Instance.InitSteam();
        State = new GameCoreState();
        GetTree().AutoAcceptQuit = false;

        _popupContainer.Get(this);
        _developerConsole.Get(this);
        State.ThumbnailGenerator = _thumbnailGenerator.Get(this);
    }

    public override void _Ready()
    {
        State.ErrorMessageRequested += OnErrorMessageRequested;
        State.Telemetry.SendEventsRequested += OnSendEventsRequested;
        SteamWrapper.Instance.JoinedLobby += OnJoinedLobby;
        SteamWrapper.Instance.JoinLobbyFailed += OnJoinLobbyFailed;
        SteamWrapper.Instance.IncomingP2PSessionRequested += OnIncomingP2PSessionRequested;
        Steam.DlcInstalled += OnDlcInstalled;

        SetUpLocale();
        ApplySettings();
        State.SerializedState.Settings.ValueChanged += _ => ApplySettings();
        SendStartupTelemetry();

        LoadMainMenu(_ => { });
        if (!State.SerializedState.SaveFile.HasFinishedTelemetryFlow)
        {
            State.PopupManager.OpenPopup(_telemetryModal, this);
        }

        JoinLobbyFromLaunchArguments();
    }

    public override void _Process(double delta)
    {
        Steam.RunCallbacks();
        FeedInput();
        State.Telemetry.Update((float)delta);
        State.SerializedState.SaveSaveFileIfDirty();
    }

    public override void _Input(InputEvent inputEvent)
    {
        if (inputEvent is InputEventKey { Pressed: true, Echo: false } key)
        {
            State.PressPhysicalKey(key.PhysicalKeycode != Key.None ? key.PhysicalKeycode : key.Keycode);
        }

        if (inputEvent is InputEventMouseButton or InputEventMouseMotion)
        {
            State.SetNavigationMode(NavigationMode.Mouse);
        }
        else if (inputEvent is InputEventJoypadButton or InputEventJoypadMotion { AxisValue: > 0.5f or < -0.5f } ||
                 inputEvent is InputEventKey && DirectionalActions.Any(action => inputEvent.IsAction(action)))
        {
            State.SetNavigationMode(NavigationMode.Controller);
        }
    }

    public override void _Notification(int what)
    {
        // The player closed the window: photos still being written are finished first.
        if (what == NotificationWMCloseRequest)
        {
            QuitAfterSavingPhotos();
        }
    }

    /// <summary>
    /// The root leaves the tree only when the game quits (by the window or the quit button).
    /// </summary>
    public override void _ExitTree()
    {
        State.Telemetry.OnApplicationQuit();
        State.SerializedState.SaveSettings();
        State.SerializedState.SaveSaveFile();
        PhotographDb.Shutdown();

        State.ErrorMessageRequested -= OnErrorMessageRequested;
        SteamWrapper.Instance.JoinedLobby -= OnJoinedLobby;
        SteamWrapper.Instance.JoinLobbyFailed -= OnJoinLobbyFailed;
        SteamWrapper.Instance.IncomingP2PSessionRequested -= OnIncomingP2PSessionRequested;
        Steam.DlcInstalled -= OnDlcInstalled;
    }

    /// <summary>
    /// Replaces the current screen with a new game screen, loads the level into its world and then
    /// hands the screen to onLoaded, which starts the game as host or client.
    /// </summary>
    public async void LoadGame(Action<GameScreen> onLoaded, LevelEnum level)
    {
        State.LoadingStatus.AddLoadingScrimFlag("gameplay_loading");
        var gameScreen = _gameScreenScene.LoadAndInstantiate();
        // The screen's world sits in its world viewport, which must be one before the world is.
        gameScreen.GetNode<WorldViewport>("WorldViewport");
        State.GameScreenProvider.SetProvider(() => gameScreen);
        ShowScreen(gameScreen);

        await gameScreen.World.LoadLevel(level.ReadOrDefault());
        onLoaded(gameScreen);
    }

    /// <summary>
    /// Leaves the game, if any, and shows a new main menu.
    /// </summary>
    public void LoadMainMenu(Action<MainMenuScreen> onLoaded)
    {
        var mainMenu = _mainMenuScene.LoadAndInstantiate();
        State.GameScreenProvider.SetProvider(() => null!);
        ShowScreen(mainMenu);
        onLoaded(mainMenu);
    }

    /// <summary>
    /// Where focus returns when a popup opened from the game closes: the main menu's default
    /// control, or nothing while in game.
    /// </summary>
    public Control? GetDefaultFocusNode()
    {
        return (_screen as MainMenuScreen)?.GetDefaultFocusNode();
    }

    private void ShowScreen(Node screen)
    {
        _screen?.QueueFree();
        _screen = screen;
        AddChild(screen);
        // First child, so the popups and the console draw over it.
        MoveChild(screen, 0);
    }

    /// <summary>
    /// Raw input is every action as the player presses it; the normal world input is the same
    /// while nothing (a popup, the console or the chat line) has the player's attention.
    /// </summary>
    private void FeedInput()
    {
        var isWorldInputBlocked = State.PopupManager.IsPopupOpen || State.Debug.IsConsoleOpen ||
                                  State.WorldState?.TextChat.IsTypingInChat == true;
        foreach (var action in InputMap.GetActions())
        {
            var strength = Input.GetActionStrength(action);
            var wasJustPressed = Input.IsActionJustPressed(action);
            State.Input.Raw.SetStrengthOfAction(action, strength, wasJustPressed);
            State.Input.NormalWorld.SetStrengthOfAction(action, isWorldInputBlocked ? 0 : strength, wasJustPressed && !isWorldInputBlocked);
        }

        var mouseVelocity = Input.GetLastMouseVelocity();
        State.Input.Raw.SetMouseVelocity(mouseVelocity);
        State.Input.NormalWorld.SetMouseVelocity(isWorldInputBlocked ? Vector2.Zero : mouseVelocity);
    }

    /// <summary>
    /// On the first run the locale follows Steam's language; the profanity filter follows the
    /// locale.
    /// </summary>
    private void SetUpLocale()
    {
        var settings = State.SerializedState.Settings;
        if (settings.Locale == LocaleEnum.None)
        {
            settings.Locale = SteamWrapper.Instance.GetDefaultLocale();
            State.Telemetry.Send(new TelemetryEventAutoLocaleChosen { ChosenLocale = settings.Locale });
            State.SerializedState.SaveSettings();
        }

        State.ProfanityFilter = new ProfanityFilter(settings.Locale.ReadOrDefault().SteamName);
    }

    /// <summary>
    /// The settings that the engine holds: window mode, vsync, frame rate cap and master volume.
    /// </summary>
    private void ApplySettings()
    {
        var settings = State.SerializedState.Settings;
        DisplayServer.WindowSetMode(settings.WindowMode switch
        {
            FullscreenMode.Windowed => DisplayServer.WindowMode.Windowed,
            FullscreenMode.Fullscreen => DisplayServer.WindowMode.ExclusiveFullscreen,
            _ => DisplayServer.WindowMode.Fullscreen,
        });
        DisplayServer.WindowSetVsyncMode(settings.Vsync ? DisplayServer.VSyncMode.Enabled : DisplayServer.VSyncMode.Disabled);
        Engine.MaxFps = (int)settings.FramerateCap;
        AudioServer.SetBusVolumeLinear(AudioServer.GetBusIndex(StringNameCache.BusMaster), settings.MasterVolume);
    }

    private void SendStartupTelemetry()
    {
        State.Telemetry.SendDataFromLastSession();
        State.Telemetry.SendUnsentFiles();
        State.Telemetry.Send(new TelemetryEventAppStarted
        {
            GameLocale = State.SerializedState.Settings.Locale,
            Version = VersionManager.GetVersion(),
            OperatingSystemName = OS.GetName(),
            DeviceModel = OS.GetModelName(),
            DeviceLanguage = OS.GetLocale(),
            RenderingDriver = RenderingServer.GetCurrentRenderingDriverName(),
            TrueArgs = OS.GetCmdlineArgs(),
            UserArgs = OS.GetCmdlineUserArgs(),
        });
    }

    /// <summary>
    /// Steam starts the game with "+connect_lobby id" when the player accepts an invite while the
    /// game is closed; that lobby is joined once.
    /// </summary>
    private void JoinLobbyFromLaunchArguments()
    {
        if (SteamWrapper.HasHandledInitialLaunch)
        {
            return;
        }

        SteamWrapper.HasHandledInitialLaunch = true;
        var arguments = OS.GetCmdlineArgs();
        var index = Array.IndexOf(arguments, "+connect_lobby");
        if (index >= 0 && index + 1 < arguments.Length && ulong.TryParse(arguments[index + 1], out var lobbyId))
        {
            SteamWrapper.Instance.StartJoinLobby(lobbyId);
        }
    }

    private void OnJoinedLobby(ulong ownerSteamId, bool isHost, ulong lobbyId)
    {
        // The host is already in its game; everyone else loads the level and then joins. The id is
        // set once loaded, when the screen left behind has left its own lobby.
        if (isHost)
        {
            State.CurrentSteamLobbyId = lobbyId;
            return;
        }

        LoadGame(game =>
        {
            State.CurrentSteamLobbyId = lobbyId;
            game.World.StartAsSteamJoiner(lobbyId, ownerSteamId);
        }, LevelEnum.TestArea1);
    }

    private void OnJoinLobbyFailed(ChatRoomEnterResponse response)
    {
        LocalClient.Error($"Failed to join lobby: {response}");
        State.ShowErrorMessage(State.TranslatedFromId(LocalizationTableIds.error__title__join_failed),
            State.TranslatedFromId(LocalizationTableIds.error__description__failed_to_join_lobby_with_code), GetDefaultFocusNode());
    }

    private void OnIncomingP2PSessionRequested(ulong steamId)
    {
        Steam.AcceptP2PSessionWithUser(steamId);
    }

    private void OnDlcInstalled(uint appId)
    {
        foreach (var dlc in ConfigServer.Instance.GetAllInstancesOfType<DlcConfig>().Where(dlc => dlc.AppId == appId))
        {
            State.InvokeDlcChanged(dlc.UidAsEnum(), true);
        }
    }

    /// <summary>
    /// The telemetry uploader. No telemetry server is reachable here, so a batch is sent by adding its rows to the
    /// local log of sent telemetry; like an upload, it is done a moment later, when the next batch may go.
    /// </summary>
    private void OnSendEventsRequested(Telemetry.IRequest request)
    {
        foreach (var row in (request as Telemetry.IRequestWithRows)?.GetRows() ?? [])
        {
            State.Telemetry.AppendTelemetryRowToLocalFile(SerializationConstants.AppDataFiles, row);
        }

        Callable.From(() => State.Telemetry.InProgressRequest = null).CallDeferred();
    }

    private void OnErrorMessageRequested(TranslatedString title, TranslatedString message, Control focusReturn)
    {
        State.PopupManager.OpenPopup(_errorPopup, this, focusReturn).Initialize(title, message);
    }

    private async void QuitAfterSavingPhotos()
    {
        await PhotographDb.Shutdown();
        GetTree().Quit();
    }
}
