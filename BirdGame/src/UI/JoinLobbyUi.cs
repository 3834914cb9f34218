/*
 * Joins a Steam lobby from a code typed into the text field, on either a button press or Enter. In
 * Big Picture mode, accepting on the focused field opens Steam's gamepad keyboard, and its
 * submitted text is copied back into the field.
 */
using BirdGame.Core;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class JoinLobbyUi : Control
{
    readonly CachedNode<Button> _button = new("Button");
    readonly CachedNode<LineEdit> _textField = new("LineEdit");
    readonly ParentCore _parentCore = new();
    GameCoreState CoreState => _parentCore.State(this);

    public override void _Ready()
    {
        _button.Get(this).Pressed += OnJoinPressed;
        _textField.Get(this).TextSubmitted += OnSubmitted;
    }

    public override void _EnterTree()
    {
        // Subscribed on entering the tree and removed on exit, so a detached node no longer
        // receives keyboard results.
        Steam.GamepadTextInputDismissed += OnSteamKeyboardDismissed;
    }

    public override void _ExitTree()
    {
        Steam.GamepadTextInputDismissed -= OnSteamKeyboardDismissed;
    }

    void OnSteamKeyboardDismissed(bool submitted, string enteredText, uint appId)
    {
        // A cancelled keyboard leaves the existing text unchanged.
        if (submitted)
            _textField.Get(this).Text = enteredText;
    }

    public override void _Input(InputEvent inputEvent)
    {
        if (_textField.Get(this).HasFocus()
            && inputEvent.IsActionPressed("ui_accept")
            && Steam.IsSteamInBigPictureMode())
        {
            // The input is capped at 32 characters and prefilled with the current field text.
            Steam.ShowGamepadTextInput(
                GamepadTextInputMode.Normal,
                GamepadTextInputLineMode.SingleLine,
                CoreState.TranslatedFromId(LocalizationTableIds.Joinlobby, []),
                32,
                _textField.Get(this).Text
            );
        }
    }

    void OnSubmitted(string newText)
    {
        OnJoinPressed();
    }

    void OnJoinPressed()
    {
        // The code is upper-cased and then trimmed, so " abcd " is decoded as "ABCD". A null
        // result means nothing is joined.
        var str = _textField.Get(this).Text.ToUpperInvariant();
        var value = SteamWrapper.Instance.DecodeLobbyCode(str.Trim());
        if (value != null)
        {
            SteamWrapper.Instance.StartJoinLobby(value.Value);
        }
    }
}
