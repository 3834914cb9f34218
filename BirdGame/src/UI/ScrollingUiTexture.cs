/*
 * Stops the scrolling texture's shader motion when the saved settings ask for reduced motion,
 * checking once when the control becomes ready.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class ScrollingUiTexture : Control
{
	private readonly ParentCore _core = new();
    private GameCoreState CoreState => _core.State(this);

    private CachedNode<ColorRect> _background = new("SolidBackground");
    private readonly CachedNode<TextureRect> _scrollingTextureRect = new("ScrollingTexture");
    
    public override void _Ready()
    {
        if (CoreState.SerializedState.Settings.ReducedMotion)
        {
            // With any other material, or none, the texture is left as it is.
            if (_scrollingTextureRect.Get(this).Material is ShaderMaterial material)
            {
                material.SetShaderParameter("scroll_speed", Vector2.Zero);
            }
        }
    }
}
