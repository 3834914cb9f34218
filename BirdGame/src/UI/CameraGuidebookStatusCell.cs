/*
 * Displays one guidebook pose cell. It shows the pose name in the given locale and a compact star
 * image chosen by the star count; calling Display again overwrites both.
 */
using BirdGameData.Serialization;
using WelteVik.Generated;

namespace BirdGame.UI;

using Godot;
using WelteVikGodot.Core;

public partial class CameraGuidebookStatusCell : Control
{
    private readonly CachedNode<TextureRect> _stars = new(
        //Path
        "VBoxContainer/Stars"
        );

    private readonly CachedNode<Label> _label = new(
        //Path
        "VBoxContainer/Label"
        );

    private readonly CachedResource<Texture2D> _oneStar = new("res://Art/UI/StarsCompact1.png");
    private readonly CachedResource<Texture2D> _threeStars = new("res://Art/UI/StarsCompact3.png");
    private readonly CachedResource<Texture2D> _twoStars = new("res://Art/UI/StarsCompact2.png");

    public void Display(GuidebookPose pose, int starCount, LocaleEnum locale)
    {
        _label.Get(this).Text = SerializationConstants.GetPoseName(pose, locale);
        _stars.Get(this).Texture = GetTextureForStarCount(starCount);
    }

    private Texture2D GetTextureForStarCount(int starCount)
    {
        // Counts 1 to 3 pick the matching image, which is loaded on first use. Any other count,
        // such as 0 for a pose with no entry, sets the texture to null, leaving no stars shown.
        return starCount switch
        {
            1 => _oneStar.GetOrLoad(),
            2 => _twoStars.GetOrLoad(),
            3 => _threeStars.GetOrLoad(),
            _ => null
        };
    }
}
