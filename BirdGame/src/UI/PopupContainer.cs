/*
 * Shows popups that are pushed onto the popup manager's stack. An open request pushes the popup,
 * frees the mouse, adds the popup and any custom scrim as children, plays its open sound and gives
 * it navigation. Each frame the top popup is checked: while it is valid the container is shown and
 * its close sound remembered. Once it is invalid it is popped, the mouse is locked again and the
 * remembered sound played. An empty stack hides the container.
 */
using BirdGame.Core;
using Godot;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class PopupContainer : Control
{
	private readonly ParentCore _core = new();

	public override void _EnterTree()
	{
		Visible = false;
		CoreState.PopupManager.PopupRequested += OpenPopup;
	}

	public override void _ExitTree()
	{
		// Returns focus to the control passed with the most recently opened popup, if that control
		// is still valid.
		if (_focusReturn.IsValid())
			_focusReturn.CallDeferred(Control.MethodName.GrabFocus);
		CoreState.PopupManager.PopupRequested -= OpenPopup;
	}

	public override void _Process(double delta)
	{
		if (CoreState.PopupManager.TryPeek(out PopupController popup))
		{
			if (PopupController.IsPopupValid(popup))
			{
				Visible = true;
				// The close sound is stored now because it is played only after the popup has
				// become invalid and been popped.
				_pendingCloseSound = popup.CloseSound;

				if (!popup.HasFinishedOpening)
					CoreState.PopupManager.MarkOpened(popup);
			}
			else
			{
				CoreState.PopupManager.Pop();
				_core.State(this).MouseLock.LockMouse();

				if (_pendingCloseSound is not null)
				{
					AudioStreamPlayer player = _closeSoundPlayer.Get(this);
					player.Stream = _pendingCloseSound;
					player.Play();
				}
			}
		}
		else
			Visible = false;
	}

	private Control _focusReturn;
	private AudioStream _pendingCloseSound;

	private void OpenPopup(PopupController popupInstance, Control focusReturn)
	{
		CoreState.PopupManager.Push(popupInstance);
		_core.State(this).MouseLock.FreeMouse();
		PerfClamps.Start("add_child");
		PopupRoot.AddChild(popupInstance);
		PerfClamps.End("add_child");

		if (popupInstance.OpenSound is not null)
		{
			AudioStreamPlayer player = _openSoundPlayer.Get(this);
			player.Stream = popupInstance.OpenSound;
			player.Play();
		}

		Control customScrim = popupInstance.InstantiateCustomScrim();
		if (customScrim is not null)
			ScrimRoot.AddChild(customScrim);

		CoreState.FocusState.SetNavigationOwner(popupInstance);
		_focusReturn = focusReturn;
	}

	private readonly CachedNode<AudioStreamPlayer> _closeSoundPlayer = new("CloseSound");
	private readonly CachedNode<AudioStreamPlayer> _openSoundPlayer = new("OpenSound");
	private readonly CachedNode<Control> _popupRoot = new("PopupRoot");
	private readonly CachedNode<Control> _scrimRoot = new("ScrimRoot");

	private Control PopupRoot => _popupRoot.Get(this);
	private Control ScrimRoot => _scrimRoot.Get(this);

	private GameCoreState CoreState => _core.State(this);
}
