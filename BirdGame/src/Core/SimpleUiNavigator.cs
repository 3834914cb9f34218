/*
 * Implements the UI navigator interface with empty methods, so focus, navigation mode, owner and
 * hover updates are accepted and ignored.
 */
using BirdGame.UI;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public class SimpleUiNavigator : IUiNavigator
{
    public void OnFocusChanged(Control newlyFocusedControl)
    {}
    
    public void OnNavigationModeChanged(NavigationMode navigationMode)
    {}

    public void SetNavigationOwner(INavigationOwner control)
    {}

    public void UpdateHoverAndFocus(NavigationMode navigationMode)
    {}
}
