/*
 * Draws debug markers over a polaroid image for each qualifying bird in the photograph: a circle,
 * a dashed feet-to-head line, and the translated species name with its star rating. Visibility
 * follows the ShowPolaroidDetails debug flag, read once on entering the tree. SetPhotograph stores
 * the photo and queues a redraw, which is what makes the markers change.
 */
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVikGodot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class PolaroidOverlay : Control
{
    private readonly ParentCore _parentCore = new();
    private GameCoreState CoreState => _parentCore.State(this);
    private Photograph _photograph = Photograph.CreateEmpty("EMPTY");
    
    public override void _EnterTree()
    {
        Visible = CoreState.Debug.ShowPolaroidDetails;
    }
    public override void _Draw()
    {
        var font = GetThemeFont("normal_font");
        foreach (var bird in _photograph.AllQualifyingBirds())
        {
            //Old Pics
            if ((int)bird.Description.Version < 1)
            {
                // A description with a version below 1 gets only an "Old Photo" label, one font
                // height below the top-left corner, and no markers.
                DrawString(font, Vector2.Zero + new Vector2(0, font.GetHeight()), "Old Photo", HorizontalAlignment.Center, modulate: Colors.Orange);
                continue;
            }
            
            var center = bird.Description.CenterScreenPosition(GetRect());
            var head = bird.Description.HeadScreenPosition(GetRect());
            var feet = bird.Description.FeetScreenPosition(GetRect());
         
            // The radius is half the head-to-feet distance. For example, a head at (100,40) and
            // feet at (100,120) are 80 apart, which gives a radius of 40.
            float radius = (head - feet).Length() / 2;
            DrawCircle(center, radius, Colors.Blue, false, 3f, true);
            DrawDashedLine(feet, head, Colors.OrangeRed, 3f, 3f, true, true);

            var name = $"{CoreState.Translated(bird.BirdSpecies.BirdNameLocalized)}";
            var text = $"{name} ({bird.Description.StarRating(false)})";
            var stringSize = font.GetStringSize(
                text,
                HorizontalAlignment.Left,
                -1,
                16,
                TextServer.JustificationFlag.Kashida | TextServer.JustificationFlag.WordBound,
                TextServer.Direction.Auto,
                TextServer.Orientation.Horizontal);
            // With width -1, the alignment argument does nothing, so subtracting half the measured
            // width centers the text. Adding the radius places it at the circle's bottom edge.
            DrawString(font, center + new Vector2(-stringSize.X / 2, radius), text, HorizontalAlignment.Center, modulate: Colors.Orange);
        }
        
    }

    public void SetPhotograph(Photograph photograph)
    {
        _photograph = photograph;
        QueueRedraw();
    }
}
