/*
 * A popup with no extra behaviour on open, on close or per frame.
 */
using Godot;

namespace BirdGame.UI;

public partial class SimplePopup : PopupController
{
    [Export] private Control _defaultFocusNode;
    
    protected override void OnPopupOpened()
    {
    }

    protected override void OnPopupClosed()
    {
    }

    public override void AfterProcess(double delta)
    {
    }

    /// <summary>
    /// Falls back to the first button when no focus node is exported.
    /// </summary>
    public override Control GetDefaultFocusNode() => _defaultFocusNode ?? GetFirstButton();
}
