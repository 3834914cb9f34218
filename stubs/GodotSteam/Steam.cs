// Stand-in for the GodotSteam bindings: a running Steam client signed in as one local user, with no friends, apps or DLC of its own.
using System;
using System.Collections.Generic;
using Godot;

namespace GodotSteam;

/// <summary>
/// The Steam singleton. Its state lives in this process: lobbies, lobby data, P2P packets and achievements.
/// Callbacks are queued as Steam queues them and raised by <see cref="RunCallbacks"/>, which the game calls each frame.
/// </summary>
public partial class Steam : GodotObject
{
    /// <summary>The signed-in user's id: an individual account in the public universe.</summary>
    private const ulong LocalSteamId = 76561197960265729UL;

    private static readonly Steam _instance = new();
    private static readonly Queue<Action> _pendingCallbacks = new();
    private static readonly HashSet<uint> _subscribedApps = new();
    private static readonly HashSet<string> _achievements = new();
    private static bool _isInitialized;
    private static uint _appId;
    private static uint _lastScreenshotHandle;

    public static event Action<bool, bool, uint> OverlayToggled;
    public static event Action<uint> DlcInstalled;
    public static event Action<bool, string, uint> GamepadTextInputDismissed;

    public static GodotObject GetInstance() => _instance;

    /// <summary>The game was launched by Steam (here: always), so it never has to relaunch.</summary>
    public static bool RestartAppIfNecessary(uint appId) => false;

    public static SteamInitExResult SteamInitEx(uint appId, bool embedCallbacks)
    {
        _isInitialized = true;
        _appId = appId;
        return new SteamInitExResult { Status = SteamInitExResult.SteamInitExStatus.Ok, Verbal = "Steamworks active." };
    }

    /// <summary>Raises the callbacks queued before this call, in order.</summary>
    public static void RunCallbacks()
    {
        for (var count = _pendingCallbacks.Count; count > 0; count--)
        {
            _pendingCallbacks.Dequeue()();
        }
    }

    private static void QueueCallback(Action callback)
    {
        _pendingCallbacks.Enqueue(callback);
    }

    public static ulong GetSteamID() => _isInitialized ? LocalSteamId : 0;

    public static string GetPersonaName() => _isInitialized ? System.Environment.UserName : "";

    /// <summary>Only the local user is known to this client, so any other id is unknown.</summary>
    public static string GetFriendPersonaName(ulong steamId) =>
        _isInitialized && steamId == LocalSteamId ? GetPersonaName() : "[unknown]";

    public static int GetFriendCount(FriendFlag flags) => 0;

    public static ulong GetFriendByIndex(int index, FriendFlag flags) => 0;

    /// <summary>The game a user is playing: known only for the local user, who plays this app, in their first lobby if any.</summary>
    public static Godot.Collections.Dictionary GetFriendGamePlayed(ulong steamId)
    {
        var result = new Godot.Collections.Dictionary();
        if (!_isInitialized || steamId != LocalSteamId)
        {
            return result;
        }

        result["id"] = (ulong)_appId;
        result["ip"] = 0;
        result["game_port"] = 0;
        result["query_port"] = 0;
        result["lobby"] = (LobbyOfLocalUser()?.Id ?? 0).ToString();
        return result;
    }

    public static string GetSteamUILanguage() => "english";

    public static bool IsSteamInBigPictureMode() => false;

    /// <summary>The gamepad keyboard only opens in Big Picture mode, which this client is never in.</summary>
    public static bool ShowGamepadTextInput(GamepadTextInputMode inputMode, GamepadTextInputLineMode lineMode,
        string description, uint maxCharacters, string presetText = "") => false;

    /// <summary>The overlay is disabled in this client, so nothing opens.</summary>
    public static void ActivateGameOverlayInviteDialog(ulong lobbyId)
    {
    }

    /// <summary>The overlay can't show here, so the store page it was asked for is printed.</summary>
    public static void ActivateGameOverlayToStore(uint appId)
    {
        Console.WriteLine($"[Steam] overlay: store page of app {appId}");
    }

    public static bool InitFilterText(uint filterOptions = 0) => _isInitialized;

    public static void InitRelayNetworkAccess()
    {
    }

    /// <summary>The user owns no app or DLC unless <see cref="SetSubscribedApp"/> said so.</summary>
    public static bool IsSubscribedApp(uint appId) => _isInitialized && _subscribedApps.Contains(appId);

    /// <summary>
    /// Stand-in only: lets a test give the user an app (or take it away). A newly owned app raises DlcInstalled.
    /// </summary>
    public static void SetSubscribedApp(uint appId, bool isSubscribed)
    {
        if (!isSubscribed)
        {
            _subscribedApps.Remove(appId);
            return;
        }

        if (_subscribedApps.Add(appId))
        {
            QueueCallback(() => DlcInstalled?.Invoke(appId));
        }
    }

    /// <summary>The app has no DLC that this client knows of.</summary>
    public static List<Dlc> GetDLCData() => new();

    public static bool SetAchievement(string name)
    {
        if (!_isInitialized || string.IsNullOrEmpty(name))
        {
            return false;
        }

        _achievements.Add(name);
        return true;
    }

    /// <summary>Whether the user has the achievement: "ret" (false if not signed in) and "achieved".</summary>
    public static Godot.Collections.Dictionary GetAchievement(string name)
    {
        return new Godot.Collections.Dictionary
        {
            ["ret"] = _isInitialized,
            ["achieved"] = _achievements.Contains(name),
        };
    }

    public static bool ClearAchievement(string name)
    {
        if (!_isInitialized || string.IsNullOrEmpty(name))
        {
            return false;
        }

        _achievements.Remove(name);
        return true;
    }

    /// <summary>Achievements are kept in the process, so storing them always succeeds once signed in.</summary>
    public static bool StoreStats() => _isInitialized;

    /// <summary>
    /// Steam takes an RGB image (3 bytes a pixel) into the user's screenshot library and returns its handle, or 0 if
    /// it is malformed. That library is not here: the image is checked and given a handle, which is printed with its
    /// size; the pixels are not kept.
    /// </summary>
    public static uint WriteScreenshot(byte[] rgb, int width, int height)
    {
        if (!_isInitialized || width <= 0 || height <= 0 || rgb.Length != width * height * 3)
        {
            return 0;
        }

        uint handle = ++_lastScreenshotHandle;
        Console.WriteLine($"[Steam] screenshot library: screenshot {handle} taken ({width}x{height} RGB)");
        return handle;
    }
}
