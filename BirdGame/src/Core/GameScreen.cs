using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using GodotSteam;
using WelteVik.Generated;
using WelteVikCore.ArgumentParsing;
using WelteVikCore.Core;
using WelteVikGodot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

/// <summary>
/// Sub-screen of the MainMenuScreen, shown when in game. Contains a single instance of World.cs.
/// </summary>
public partial class GameScreen : WorldStateOwner
{
	/// <summary>
	/// The node paths are relative to this GameScreen; the World node must stay a child of the
	/// WorldViewport node.
	/// </summary>
	private readonly CachedNode<World> _world = new CachedNode<World>("WorldViewport/World");
	private readonly CachedNode<WorldViewport> _worldViewport = new CachedNode<WorldViewport>("WorldViewport");
	
	/// <summary>
	/// The game world the player is viewing.
	/// </summary>
	public World World => _world.Get(this);

	/// <summary>
	/// Propagate input to the world viewport, where it will be caught by the world.
	/// </summary>
	/// <param name="inputEvent"></param>
	public override void _Input(InputEvent inputEvent)
	{
		// Every input event is forwarded to the viewport, which otherwise would not receive input.
		_worldViewport.Get(this).PushInput(inputEvent);
	}
}
