/*
 * Rebinds one input action through a two-tap confirmation popup. Initialize stores the action name
 * and sets the labels, and the hardware display stays hidden until something is captured.
 * AfterInput takes the first qualifying press as a pending binding, and a later press that
 * compares equal to it saves the keybind to the serialized settings and closes the popup.
 * AfterProcess closes the popup without saving once cancel has been held long enough.
 */
using System.Collections.Generic;
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;
using WelteVikGodot.DataContainers;

namespace BirdGame.UI;

/// <summary>
/// Popup that waits for an input, then asks for the same input again to confirm it as the
/// action's new binding. Holding cancel closes the popup.
/// </summary>
public partial class RebindKeyPopup : PopupController
{
    /// <summary>
    /// Mouse buttons are rejected as bindings for these actions in AfterInput.
    /// </summary>
    readonly HashSet<string> _actionsBannedFromMouseInput = new HashSet<string> { "pause", "console" };
    readonly CachedNode<Control> _focusSink = new("ShrinkContainer/PanelContainer/VStack/ButtonDisplay/FocusSink");
    readonly CachedNode<HardwareButtonDisplay> _hardwareButtonDisplay = new("ShrinkContainer/PanelContainer/VStack/ButtonDisplay");
    readonly CachedNode<RichTextLabel> _holdBackLabel = new("ShrinkContainer/PanelContainer/VStack/HoldBackLabel");
    readonly CachedNode<Label> _subtitleLabel = new("ShrinkContainer/PanelContainer/VStack/Subtitle");

    readonly CachedNode<Label> _titleLabel = new("ShrinkContainer/PanelContainer/VStack/Title");
    string _actionName = string.Empty;

    /// <summary>
    /// Null until a press converts to a serializable event; once set, later presses can only
    /// confirm it, never replace it.
    /// </summary>
    SerializedInputEvent? _pendingBinding;
    /// <summary>
    /// Seconds the cancel action has been held without a break.
    /// </summary>
    float _timer;

    RichTextLabel HoldBackLabel => _holdBackLabel.Get(this);

    public void Initialize(string actionName)
    {
        _actionName = actionName;
        _titleLabel.Get(this).Text = CoreState.Translated($"action.{actionName}");
        _subtitleLabel.Get(this).Text = CoreState.Translated($"key_rebind.tap_desired_input");
        _hardwareButtonDisplay.Get(this).Visible = false;
    }

    protected override void OnPopupOpened()
    {
        HoldBackLabel.Clear();
        HoldBackLabel.AddText(CoreState.Translated($"key_rebind.cancel", " "));
        HoldBackLabel.AddImage(
            new ControllerIconTexture { path = "ui_cancel" },
            HoldBackLabel.GetThemeFontSize("normal_font") * 2);
    }

    protected override void OnPopupClosed()
    {
    }

    void AssignSelectedBinding()
    {
        if (_pendingBinding == null)
            return;
        CoreState.SerializedState.Settings!.AddKeybind(_actionName, (SerializedInputEvent)_pendingBinding, false);
    }

    public override void AfterProcess(double delta)
    {
        if (Input.IsActionPressed(StringNameCache.UiCancel))
        {
            _timer += (float)delta;
            // At 60 frames per second, about 45 consecutive frames of holding cancel close the
            // popup; any frame without it resets the count.
            if (_timer > 0.75f)
                ClosePopup();
        }
        else
        {
            _timer = 0;
        }
    }

    public override Control GetDefaultFocusNode()
    {
        return _focusSink.Get(this);
    }

    protected override void AfterInput(InputEvent inputEvent)
    {
        // Ignore release events (pressed == false)
        if (!inputEvent.IsPressed())
            return;

        if (inputEvent is InputEventMouseMotion)
            return;
        if (inputEvent is InputEventKey { Echo: true })
            return;

        // Clicks on a hovered button are left to that button so they don't become a binding.
        if (IsAnyButtonHovered() && inputEvent is InputEventMouseButton)
            return;

        if (_actionsBannedFromMouseInput.Contains(_actionName) && inputEvent is InputEventMouseButton)
            return;

        if (_pendingBinding != null)
        {
            var bind = SerializedInputEvent.FromInputEventNullable(inputEvent);
            // A different press is ignored and the popup keeps waiting for a matching one.
            if (bind == _pendingBinding)
            {
                AssignSelectedBinding();
                ClosePopup();
            }
        }
        else
        {
            // If the event doesn't convert, this stays null and the next press is captured afresh,
            // but the subtitle still switches to the confirm prompt.
            _pendingBinding = SerializedInputEvent.FromInputEventNullable(inputEvent);
            if (_pendingBinding != null)
            {
                _hardwareButtonDisplay.Get(this).Visible = true;
                _hardwareButtonDisplay.Get(this).DisplayExactEvent(inputEvent);
            }

            _subtitleLabel.Get(this).Text = CoreState.Translated($"key_rebind.tap_again_to_confirm");
        }
    }

    bool IsAnyButtonHovered()
    {
        // Walks every descendant on each qualifying press.
        foreach (var child in this.GetAllDescendants())
            if (child is Button btn && btn.IsHovered())
                return true;

        return false;
    }
}
