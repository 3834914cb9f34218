using System.Collections.Generic;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

/// <summary>
/// Which piece of UI owns keyboard and controller focus. Owners stack up as they take over (a
/// popup over the pause menu over a panel); when the top one stops being valid, the one below it
/// owns focus again.
/// </summary>
public class FocusState
{
    private readonly List<INavigationOwner> _owners = new();

    /// <summary>
    /// The newest owner that is still valid, or null when there is none.
    /// </summary>
    public INavigationOwner? CurrentOwner
    {
        get
        {
            // Owners that went away are dropped as they are found on top.
            while (_owners.Count > 0 && !IsValidOwner(_owners[^1]))
            {
                _owners.RemoveAt(_owners.Count - 1);
            }

            return _owners.Count > 0 ? _owners[^1] : null;
        }
    }

    /// <summary>
    /// Makes the owner the current one and moves focus to its default control.
    /// </summary>
    public void SetNavigationOwner(INavigationOwner owner)
    {
        _owners.Remove(owner);
        _owners.Add(owner);
        FocusCurrentOwner();
    }

    /// <summary>
    /// Moves focus to the current owner's default control, if it has one that can take focus now.
    /// </summary>
    public void FocusCurrentOwner()
    {
        var control = CurrentOwner?.GetDefaultFocusNode();
        if (control.IsValidAndInsideTree() && control!.IsVisibleInTree())
        {
            control.GrabFocus();
        }
    }

    /// <summary>
    /// Whether the control belongs to the current owner (is the owner or one of its descendants).
    /// </summary>
    public bool IsInCurrentOwner(Control control)
    {
        return CurrentOwner is Node owner && (owner == control || owner.IsAncestorOf(control));
    }

    private static bool IsValidOwner(INavigationOwner owner)
    {
        if (owner is Node node && !node.IsValidAndInsideTree())
        {
            return false;
        }

        return owner is not INavigationOwnerExtended extended || extended.IsValidNavigationOwner();
    }
}
