using System;
using BirdGame.Core;
using Godot;
using Godot.Bridge;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class KeybindBoundButton : SoundEffectButton
{
    // When the node is set as the focused node, it will get pressed immediately if the controller button is the same.
    // This will confuse the player into the thinking that pressing the bind button sets the keybind.
    // Ex. By selecting the keyboard bind with a mouse instead of D-pad.
    bool _wasPressedOnce;

    InputEvent _savedEvent;

    string _actionName = String.Empty;
    readonly CachedNode<TextureRect> _clearOverlay = new("ClearOverlay");
    readonly ParentCore _core = new();
    readonly CachedNode<HardwareButtonDisplay> _textureRect = new("ButtonDisplay");
    Button _addButton;
    GameCoreState CoreState => _core.State(this);

    public void Setup(string actionName, InputEvent inputEvent, Button addButton)
    {
        _savedEvent = inputEvent;
        _actionName = actionName;
        ShowDeleteUx(false);
        FocusEntered += OnFocusEntered;
        FocusExited += OnFocusLeave;
        _textureRect.Get(this).DisplayExactEvent(inputEvent);
        _addButton = addButton;
    }

    void OnFocusEntered()
    {
        ShowDeleteUx(false);
    }

    void OnFocusLeave()
    {
        ShowDeleteUx(false);
    }

    /// <summary>
    /// The first press only arms deletion by showing the overlay. A second press while it is still
    /// armed removes the binding.
    /// </summary>
    public override void _Pressed()
    {
        if (_savedEvent == null) return;
        if (_wasPressedOnce)
        {
            CoreState.SerializedState.Settings.RemoveSpecificKeybind(_actionName, _savedEvent);
            // Focus moves to the add button after removal. This is skipped if that button has been
            // freed.
            if (_addButton.IsValid()) _addButton.GrabFocus();
        }
        else
        {
            ShowDeleteUx(true);
        }
    }

    void ShowDeleteUx(bool shouldDelete)
    {
        // Losing focus disarms the button, so one press after focus returns never deletes.
        _wasPressedOnce = shouldDelete;
        _clearOverlay.Get(this).Visible = shouldDelete;
    }
}
