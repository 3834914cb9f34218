/*
 * An interaction contract that writes display text into a RichTextLabel, gates on CanInteract and
 * handles OnInteract.
 */
using WelteVikGodot.Core;
using Godot;

namespace BirdGame.Core;

public interface IPlayerInteractable
{
	void AppendDisplayName(RichTextLabel label);
	void OnInteract();
	void AppendNonInteractiveMessage(RichTextLabel label);
	bool CanInteract();
}
