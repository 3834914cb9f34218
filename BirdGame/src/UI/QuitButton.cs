/*
 * Sound-effect button that quits the whole application when pressed.
 */
using Godot;

namespace BirdGame.UI
{
    public partial class QuitButton : SoundEffectButton
    {
        public override void _Pressed()
        {
            GetTree().Quit();
        }
    }
}
