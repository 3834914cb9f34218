/*
 * Base class for first- and third-person player visuals. Its sealed _Ready sets up the arms with
 * the subclass's mode and mouth position, then calls _Ready2 for subclass setup.
 */
using Godot;
using WelteVikGodot.Core;
using BirdGame.Core;

namespace BirdGame.Player;

public abstract partial class PlayerVisuals : Node3D
{
	protected abstract bool IsThirdPerson();
	public abstract PlayerArms Arms { get; }
	protected abstract Vector3 GetMouthPosition();
	
	private readonly ParentWorldOwner _worldOwner = new ();
	protected WorldState State => _worldOwner.State(this);

	public sealed override void _Ready()
	{
		Arms.Setup(IsThirdPerson(), GetMouthPosition());
		_Ready2();
	}

	public virtual void _Ready2() {}
}
