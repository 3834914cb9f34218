using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BirdGame.UI;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

/// <summary>
/// The stack of open popups. OpenPopup makes a popup and asks for it to be shown; the
/// PopupContainer that listens adds it to the tree and pushes it, marks it opened once it is on
/// screen, and pops it once it has closed.
/// </summary>
public class PopupManager
{
    private readonly List<PopupController> _stack = new();

    /// <summary>
    /// Raised with the new popup and the control that gets focus back when it closes.
    /// </summary>
    public event Action<PopupController, Control?>? PopupRequested;

    public PopupController? TopPopup => _stack.Count > 0 ? _stack[^1] : null;

    public bool IsPopupOpen => _stack.Count > 0;

    /// <summary>
    /// Makes the popup and shows it on top. It is returned before it has opened, so the caller
    /// can initialize it. The popup closes by itself once the requester leaves the tree.
    /// </summary>
    public T OpenPopup<T>(CachedPackedScene<T> scene, Node requester, Control? focusReturn = null)
        where T : PopupController
    {
        var popup = scene.LoadAndInstantiate();
        popup.Requester = requester;
        popup.FocusReturn = focusReturn;
        if (PopupRequested == null)
        {
            LocalClient.Error($"{requester.Name} opened {popup.Name} but there is no popup container to show it");
        }

        PopupRequested?.Invoke(popup, focusReturn);
        return popup;
    }

    public void Push(PopupController popup)
    {
        _stack.Add(popup);
    }

    /// <summary>
    /// Removes the top popup; returns null when there is none.
    /// </summary>
    public PopupController? Pop()
    {
        if (_stack.Count == 0)
        {
            return null;
        }

        var popup = _stack[^1];
        _stack.RemoveAt(_stack.Count - 1);
        return popup;
    }

    public bool TryPeek([MaybeNullWhen(false)] out PopupController popup)
    {
        popup = TopPopup;
        return popup != null;
    }

    /// <summary>
    /// Called once the popup is on screen: it runs its open hook and takes focus.
    /// </summary>
    public void MarkOpened(PopupController popup)
    {
        popup.FinishOpening();
    }
}
