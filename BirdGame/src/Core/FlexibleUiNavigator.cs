using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

/// <summary>
/// Keeps hover and focus from both showing as the player switches devices: directional input
/// (controller or keys) always has a focused control inside the current navigation owner, while
/// pointing devices drop focus so only the hovered control is highlighted.
/// </summary>
public class FlexibleUiNavigator : IUiNavigator
{
    private readonly FocusState _focusState;
    private Control? _lastFocusedControl;

    public FlexibleUiNavigator(FocusState focusState)
    {
        _focusState = focusState;
    }

    public void OnFocusChanged(Control newlyFocusedControl)
    {
        _lastFocusedControl = newlyFocusedControl;
    }

    public void OnNavigationModeChanged(NavigationMode navigationMode)
    {
        UpdateHoverAndFocus(navigationMode);
    }

    public void UpdateHoverAndFocus(NavigationMode navigationMode)
    {
        switch (navigationMode)
        {
            case NavigationMode.Controller:
                StyleForDirectionalNavigation();
                break;
            case NavigationMode.Mouse:
            case NavigationMode.Pointer:
            case NavigationMode.Touch:
                // Focus is remembered, so going back to directional input resumes where it was.
                var focused = FocusedControl();
                if (focused != null)
                {
                    _lastFocusedControl = focused;
                    focused.ReleaseFocus();
                }

                break;
        }
    }

    /// <summary>
    /// Makes sure a control of the current owner has focus, so directional input has somewhere to
    /// start: the control focused last if it is still there, else the owner's default.
    /// </summary>
    public void StyleForDirectionalNavigation()
    {
        var focused = FocusedControl();
        if (focused != null && _focusState.IsInCurrentOwner(focused))
        {
            return;
        }

        if (_lastFocusedControl.IsValidAndInsideTree() && _lastFocusedControl!.IsVisibleInTree() &&
            _focusState.IsInCurrentOwner(_lastFocusedControl))
        {
            _lastFocusedControl.GrabFocus();
            return;
        }

        _focusState.FocusCurrentOwner();
    }

    private Control? FocusedControl()
    {
        var anchor = _focusState.CurrentOwner as Node ?? _lastFocusedControl;
        return anchor.IsValidAndInsideTree() ? anchor!.GetViewport().GuiGetFocusOwner() : null;
    }
}
