/*
 * Shows this Control only while a tracked ancestor Control with FocusMode All has focus. The
 * ancestor is looked up once on entering the tree and its focus is checked every frame.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class ShowWhenParentFocused : Control
{
    private readonly ParentCore _core = new();
    private Control? _parentToTrack;
    private GameCoreState CoreState => _core.State(this);

    public override void _EnterTree()
    {
        _parentToTrack = this.ClimbAncestorsUntil((Control control) => control.FocusMode is FocusModeEnum.All);
    }

    public override void _Process(double delta)
    {
        // If the tracked control is missing or no longer valid, this control stays hidden.
        Visible = _parentToTrack.IsValid() && _parentToTrack.HasFocus();
    }
}
