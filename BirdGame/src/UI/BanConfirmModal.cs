/*
 * Confirmation popup for banning a player. Initialize stores the callback and writes the prompt
 * with the player's name. Pressing the confirm button runs that callback and then closes the
 * popup.
 */
using System;
using WelteVik.Generated;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class BanConfirmModal : PopupController
{
    private readonly CachedNode<Button> _confirmButton = new("Panel/VBoxContainer/HBoxContainer/Confirm");
    private readonly CachedNode<Label> _label = new("Panel/VBoxContainer/Text");
    private Action _onConfirm = null!;

    public override Control GetDefaultFocusNode()
    {
        return _confirmButton.Get(this);
    }

    protected override void OnPopupOpened()
    {
        _confirmButton.Get(this).Pressed += OnConfirm;
    }

    private void OnConfirm()
    {
        // The callback is set only by Initialize, so Initialize should run before the button can
        // be pressed; the null-conditional call skips a callback that was never set.
        _onConfirm?.Invoke();
        ClosePopup();
    }

    protected override void OnPopupClosed()
    {
    }

    public override void AfterProcess(double delta)
    {
    }

    public void Initialize(string playerName, Action onConfirm)
    {
        _onConfirm = onConfirm;
        // Shows the localized ban prompt, a colon, then the player name.
        _label.Get(this).Text = $"{CoreState.TranslatedFromId(LocalizationTableIds.BanPrompt)}: {playerName}";
    }
}
