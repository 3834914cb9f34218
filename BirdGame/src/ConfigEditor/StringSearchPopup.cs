/*
 * String search popup whose lifecycle hooks do nothing. Its empty value is the empty string.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.ConfigEditor;

public partial class StringSearchPopup : SearchPopup<string>
{
    protected override void OnPopupOpened()
    {
        
    }

    protected override void OnPopupClosed()
    {
        
    }

    public override void AfterProcess(double delta)
    {
        
    }

    protected override void OnInitialize(string startingKey)
    {
        
    }

    protected override string GetEmptyValue()
    {
        return string.Empty;
    }
}
