/*
 * Sets this label's text once to the local Steam persona name.
 */
using BirdGame.Core;
using Godot;

namespace BirdGame.Cosmetic;

public partial class LocalPlayerNameLabel : Label
{
	public override void _Ready()
	{
		Text = SteamWrapper.Instance.GetPersonaName();
	}
}
