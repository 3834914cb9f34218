/*
 * A single screen marker that toggles its circle, star and face children to show a plain circle, a
 * lifer star, or a player's face on a body-colored circle. BasicInitialize places it centered on a
 * screen point at half opacity, and InitializeAsPlayer resets the opacity to full.
 */
using BirdGameData.Serialization;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class BinocularsHighlight : Control
{
    private readonly CachedNode<PlayerFaceUi> _face = new("Face");
    private readonly CachedNode<Control> _star = new("Star");
    private readonly CachedNode<Control> _circle = new("Circle");
    private PlayerFaceUi Face => _face.Get(this);
    private Control Star => _star.Get(this);
    private Control Circle => _circle.Get(this);

    public void InitializeAsNormal(Color? color = null)
    {
        Visible = true;
        Circle.Visible = true;
        Star.Visible = false;
        Face.Visible = false;
        // A null color leaves the circle untinted white.
        Circle.SelfModulate = color ?? Colors.White;
    }

    public void InitializeAsLifer()
    {
        Visible = true;
        Circle.Visible = false;
        Star.Visible = true;
        Face.Visible = false;
    }

    public void InitializeAsPlayer(CosmeticsStructure cosmeticsStructure)
    {
        Visible = true;
        Circle.Visible = true;
        Star.Visible = false;
        Face.Visible = true;
        Modulate = Colors.White;
        Circle.SelfModulate = cosmeticsStructure.BodyColor;
        Face.Initialize(cosmeticsStructure.LeftEye, cosmeticsStructure.RightEye, cosmeticsStructure.Mouth);
    }


    public void BasicInitialize(Vector2 position)
    {
        Visible = true;
        Modulate = new Color(1, 1, 1, .5f);
        // Subtracting half the size centers the control on the point; for a 40x40 control at
        // (100,100), the top-left corner becomes (80,80).
        Position = position - Size / 2;
    }
}
