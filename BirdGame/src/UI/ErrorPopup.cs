/*
 * Popup that shows a title and message given through Initialize and focuses its first button by
 * default. Its open, close and per-frame hooks do nothing.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class ErrorPopup : PopupController
{
	private readonly CachedNode<Label> _messageLabel = new(@"PanelContainer/Content/Message");
	private readonly CachedNode<Label> _titleLabel = new(@"PanelContainer/Content/Title");
	
	protected override void OnPopupOpened()
	{
	}

	protected override void OnPopupClosed()
	{
	}

	public override void AfterProcess(double delta)
	{
	}

	public override Control? GetDefaultFocusNode() => GetFirstButton();

	/// <summary>
	/// Both labels are found by child path from this node, so it must already have those children.
	/// </summary>
	public void Initialize(string title, string message)
	{
		_titleLabel.Get(this).Text = title;
		_messageLabel.Get(this).Text = message;
	}
}
