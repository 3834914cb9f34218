/*
 * Builds a settings row for rebinding one input action. After SetupAsAction names the action, the
 * row fills itself with one bound-key button per input event of that action, and its add button
 * opens a rebind popup for the same action. While in the tree, the row listens for settings
 * keybind changes and rebuilds only when the changed action is its own. Handlers are attached in
 * _EnterTree and removed in _ExitTree.
 */
using System.Collections.Generic;
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;


namespace BirdGame.UI;

/// <summary>
/// Main Settings Menu element for keybinding.
/// When initialied as action, it will bind all keys for an action.
/// </summary>
public partial class SettingsMenuItemKeybind : Control
{
	private readonly CachedNode<Label> _label = new("LabelContainer/Label");
	private readonly CachedNode<Control> _boundButtonsRoot = new("List/Buttons");
	private readonly CachedNode<Button> _addBindingButton = new("List/AddBindingButton");
	
	private readonly CachedPackedScene<KeybindBoundButton> _boundButtonPrefab = new("res://Scenes/UI/KeybindsBoundButton.tscn");
	private readonly CachedPackedScene<RebindKeyPopup> _rebindKeyPopup = new("res://Scenes/UI/RebindKeyPopup.tscn");

	private readonly ParentCore _core = new();

	private GameCoreState CoreState => _core.State(this);
	private Button AddBindingButton => _addBindingButton.Get(this);
	private Control BoundButtonsRoot => _boundButtonsRoot.Get(this);
		
	/// <summary>
	/// This stays null until SetupAsAction is called, and while it is null both the add button and
	/// Refresh do nothing.
	/// </summary>
	private string? _boundActionName;
	
	public override void _EnterTree()
	{
		AddBindingButton.Pressed += OnAddButtonPressed;
		CoreState.SerializedState.Settings.KeybindChanged += OnKeybindChanged;
	}

	public override void _ExitTree()
	{
		AddBindingButton.Pressed -= OnAddButtonPressed;
		CoreState.SerializedState.Settings.KeybindChanged -= OnKeybindChanged;
	}

	private void OnKeybindChanged(string actionName)
	{
		if (actionName != _boundActionName) return;
		
		Refresh();
	}

	private void OnAddButtonPressed()
	{
		if (_boundActionName is null) return;
		
		var popup = CoreState.PopupManager.OpenPopup(_rebindKeyPopup, this, AddBindingButton);
		// The popup is told which action to rebind only after it has been opened.
		popup.Initialize(_boundActionName);
	}
	
	public void SetLabel(string text)
	{
		_label.Get(this).Text = text;
	}

	public void SetupAsAction(string targetActionName)
	{
		_boundActionName = targetActionName;
		Refresh();
	}

	private void Refresh()
	{
		if (_boundActionName is null) return;
		
		// The old bound-key buttons are queued for freeing before the new ones are added, so the
		// list is rebuilt rather than appended to.
		BoundButtonsRoot.QueueFreeAllChildren();

		var inputEvents = _boundActionName.GetInputEventsForAction();
		foreach (var inputEvent in inputEvents)
		{
			var instance = _boundButtonPrefab.LoadAndInstantiate();
			// Each bound-key button receives the action name, its own input event and the row's
			// add button.
			instance.Setup(_boundActionName, inputEvent, AddBindingButton);
			BoundButtonsRoot.AddChild(instance);
		}
	}
}
