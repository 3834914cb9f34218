using Godot;

namespace BirdGame.UI;

[GlobalClass]
public partial class SoundEffectButton : Button
{
	
}
