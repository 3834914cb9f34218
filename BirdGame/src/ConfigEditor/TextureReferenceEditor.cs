/*
 * Reference editor that also previews the referenced texture in a child TextureRect.
 */
using BirdGame.Core;
using Godot;
using WelteVikGodot.Configuration;
using WelteVikGodot.Core;

namespace BirdGame.ConfigEditor;

public partial class TextureReferenceEditor : ResourceReferenceEditor<Texture2D>
{
    private readonly CachedNode<TextureRect> _textureRect = new("TextureRect");
    private TextureRect TextureRect => _textureRect.Get(this);
    
    protected override void Refresh()
    {
        ResourceReference<Texture2D>? value = GetCurrentValue();
        
        // With no reference, or a reference holding no value, the preview is hidden and its
        // texture cleared, so an earlier texture does not stay on screen.
        if (value != null && value.HasValue())
        {
            TextureRect.Visible = true;
            TextureRect.Texture = value.Path.LoadResource<Texture2D>();
        }
        else
        {
            TextureRect.Visible = false;
            TextureRect.Texture = null;
        }
    }
}
