/*
 * Stores the control a color cosmetics tab should focus, keeping the first valid one it is given.
 */
using BirdGame.Cosmetic;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

[GlobalClass]
public partial class CosmeticsMenuTabColor : CosmeticsMenuTab
{
    private Control _defaultFocusNode;

    public override Control GetDefaultFocusNode()
    {
        return _defaultFocusNode;        
    }

    public void SetDefaultFocusIfNotAlready(Control control)
    {
        // Once a valid control is stored it is never replaced, and an invalid argument is ignored.
        if (_defaultFocusNode.IsValid())
        {
            return;
        }

        if (control.IsValid())
        {
            _defaultFocusNode = control;
        }
    }
}
