/*
 * On entering the tree, assigns the exported controller icon texture to the TextureRect found at
 * SubViewport/Control/TextureRect below this node.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core
{
	public partial class ControllerIcon3D : Node3D
	{
		private GameCoreState CoreState => _core.State(this);
		private readonly ParentCore _core = new();
		[Export] private ControllerIconTexture _controllerIconTexture = new();

		private readonly CachedNode<TextureRect> _textureRect = new("SubViewport/Control/TextureRect");

		public override void _EnterTree()
		{
			_textureRect.Get(this).Texture = _controllerIconTexture;
		}

		public override void _ExitTree()
		{
		}
	}
}
