/*
 * Builds the title screen from cached scenes and child nodes. On ready, each menu button gets a
 * translated label and a press handler. Most handlers open a new popup through the shared
 * PopupManager, passing their own button as the control to refocus. The screen then takes keyboard
 * and controller navigation, with create-game as its default focus. ShowLeaveExplainer turns a
 * LeaveReason into a pair of localization ids and shows them as an error message.
 */
using System;
using BirdGame.UI;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Core;

/// <summary>
/// The title screen: create or join a game, the options, the credits, quit and the store page.
/// GameCore swaps it for a GameScreen while in game and back when the player leaves.
/// </summary>
public partial class MainMenuScreen : Control, INavigationOwner
{
    /// <summary>
    /// Each press calls OpenPopup, which calls LoadAndInstantiate on these, so every press makes a
    /// fresh popup instance rather than reusing an old one.
    /// </summary>
    private readonly CachedPackedScene<CreateLobbyPopup> _createLobbyPopup = new("res://Scenes/UI/CreateLobbyPopup.tscn");
    private readonly CachedPackedScene<JoinGamePopup> _joinGamePopup = new("res://Scenes/UI/JoinGamePopup.tscn");
    private readonly CachedPackedScene<PauseMenuUi> _optionsPopup = new("res://Scenes/UI/PauseMenu.tscn");
    private readonly CachedPackedScene<Credits> _creditsPopup = new("res://Scenes/UI/Credits.tscn");

    /// <summary>
    /// Paths are relative to this screen; each Get(this) call resolves them against this node.
    /// </summary>
    private readonly CachedNode<Button> _createGameButton = new("Buttons/CreateGame");
    private readonly CachedNode<Button> _joinGameButton = new("Buttons/JoinGame");
    private readonly CachedNode<Button> _optionsButton = new("Buttons/Options");
    private readonly CachedNode<Button> _creditsButton = new("Buttons/Credits");
    private readonly CachedNode<QuitButton> _quitButton = new("Buttons/Quit");
    private readonly CachedNode<Button> _wishlistButton = new("Buttons/Wishlist");
    private readonly CachedNode<VersionDisplay> _versionDisplay = new("Version");

    /// <summary>
    /// CoreState asks ParentCore for the shared GameCoreState from this node on every access.
    /// </summary>
    private readonly ParentCore _core = new();
    private GameCoreState CoreState => _core.State(this);

    public override void _Ready()
    {
        // The pressed button is passed as focusReturn, so when the popup closes, focus goes back
        // to that button if it is still visible in the tree.
        SetUpButton(_createGameButton, LocalizationTableIds.main_menu__create_game, () => CoreState.PopupManager.OpenPopup(_createLobbyPopup, this, _createGameButton.Get(this)));
        SetUpButton(_joinGameButton, LocalizationTableIds.main_menu__join_game, () => CoreState.PopupManager.OpenPopup(_joinGamePopup, this, _joinGameButton.Get(this)));
        SetUpButton(_optionsButton, LocalizationTableIds.main_menu__options, () => CoreState.PopupManager.OpenPopup(_optionsPopup, this, _optionsButton.Get(this)));
        SetUpButton(_creditsButton, LocalizationTableIds.main_menu__credits, () => CoreState.PopupManager.OpenPopup(_creditsPopup, this, _creditsButton.Get(this)));
        // The quit button quits by itself.
        _quitButton.Get(this).Text = CoreState.TranslatedFromId(LocalizationTableIds.main_menu__quit);
        // No popup here: the Steam overlay opens on the store page for GameConstants.SteamAppId.
        SetUpButton(_wishlistButton, LocalizationTableIds.main_menu__wishlist_now, () => Steam.ActivateGameOverlayToStore(GameConstants.SteamAppId));
        _versionDisplay.Get(this);

        // Claiming navigation makes GetDefaultFocusNode, the create-game button, this screen's
        // focus target.
        CoreState.FocusState.SetNavigationOwner(this);
    }

    public Control? GetDefaultFocusNode() => _createGameButton.Get(this);

    /// <summary>
    /// Tells the player why they are back on the main menu; leaving by choice needs no explaining.
    /// </summary>
    public void ShowLeaveExplainer(LeaveReason leaveReason)
    {
        (LocalizationTableIds title, LocalizationTableIds description) = leaveReason switch
        {
            LeaveReason.PlayerChoseToLeave => (LocalizationTableIds.None, LocalizationTableIds.None),
            LeaveReason.ConnectionWithHostFailed => (LocalizationTableIds.error__title__disconnected, LocalizationTableIds.error__description__lost_connection),
            LeaveReason.LobbyIsNotValid => (LocalizationTableIds.error__title__join_failed, LocalizationTableIds.error__description__no_lobby_data),
            LeaveReason.LobbyVersionMismatch => (LocalizationTableIds.error__title__version_mismatch, LocalizationTableIds.error__description__version_mismatch),
            LeaveReason.FailedToCreateServer => (LocalizationTableIds.error__title__steam_error, LocalizationTableIds.error__description__bad_steam),
            LeaveReason.FailureToConnectToOtherPeer => (LocalizationTableIds.error__title__join_failed, LocalizationTableIds.error__description__connection_failed),
            LeaveReason.FailedToConnectToENetHost => (LocalizationTableIds.error__title__join_failed, LocalizationTableIds.error__description__bad_enet),
            _ => (LocalizationTableIds.error__title__unspecified, LocalizationTableIds.error__description__unspecified),
        };
        // Only PlayerChoseToLeave maps to None, so a None title means the player left by choice
        // and nothing is shown.
        if (title == LocalizationTableIds.None)
        {
            return;
        }

        // For example, LobbyVersionMismatch gives the version_mismatch title and description ids,
        // and both are translated before being shown. Any reason without its own switch arm falls
        // to the unspecified pair.
        CoreState.ShowErrorMessage(CoreState.TranslatedFromId(title), CoreState.TranslatedFromId(description), GetDefaultFocusNode());
    }

    /// <summary>
    /// Sets the label from the current locale and adds onPressed to the button's Pressed signal.
    /// </summary>
    private void SetUpButton(CachedNode<Button> button, LocalizationTableIds textId, Action onPressed)
    {
        button.Get(this).Text = CoreState.TranslatedFromId(textId);
        button.Get(this).Pressed += onPressed;
    }
}
