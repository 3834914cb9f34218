/*
 * On ready, applies a cached shader material and passes it this rect's texture.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class ShinyTextureRect : TextureRect
{
    private readonly CachedResource<ShaderMaterial> _shinyBirdMaterial = new("res://Art/Materials/ShinyMaterialUI.tres");

    public override void _Ready()
    {
        var material = _shinyBirdMaterial.GetOrLoadDuplicate(false);
        // Read only once here, so a Texture assigned after _Ready won't reach the shader.
        material.SetShaderParameter("sprite_texture", Texture);
        Material = material;
    }
}
