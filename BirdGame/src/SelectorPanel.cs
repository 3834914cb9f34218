/*
 * Panel base whose virtual GrabFocus does nothing unless a subclass overrides it.
 */
using Godot;

public partial class SelectorPanel : Panel
{
	public virtual void GrabFocus(){}
}
