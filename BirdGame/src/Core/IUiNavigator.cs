using WelteVikGodot.Core;
using Godot;

namespace BirdGame.Core;

/// <summary>
/// Implemented by UI that keeps mouse hover and keyboard focus in step as the player switches
/// between mouse and keyboard.
/// </summary>
public interface IUiNavigator
{
	// When you move the mouse, an object gains the 'mouse hover' state. When you use keyboard to navigate,
	// an object gains the 'focus' state. When change happens on the _FOCUSED_ object, then this callback triggers.
	void OnFocusChanged(Control newlyFocusedControl);

	// This is called when you start using the mouse or keyboard.
	void OnNavigationModeChanged(NavigationMode navigationMode);

	// This asks the UI to update both hover and focus state based on the current input state.
	void UpdateHoverAndFocus(NavigationMode navigationMode);
}
