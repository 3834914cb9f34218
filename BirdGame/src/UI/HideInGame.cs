using BirdGame.Core;
using Godot;

namespace BirdGame.UI
{
    public partial class HideInGame : Control
    {
        private readonly ParentCore _core = new();

        /// <summary>
        /// Checked once on ready; later state changes won't update visibility.
        /// </summary>
        public override void _Ready()
        {
            // This is false when in game, and true when not in game
            Visible = !_core.State(this).IsInGame();
        }
    }
}
