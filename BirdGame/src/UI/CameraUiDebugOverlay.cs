/*
 * Draws a debugging layer of live bird scores over the camera view. It requests a redraw every
 * frame. When a CameraUi ancestor exists and the world's live-score flag is on, it rates the birds
 * inside that camera's aspect-ratio rect. It writes each bird's ratings in red at its screen
 * position and marks its centre, feet and head, joined by a dashed feet-to-head line.
 */
using BirdGame.Core;
using BirdGameData.Serialization;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.UI;

public partial class CameraUiDebugOverlay : Control
{
    private readonly CachedAncestor<CameraUi> _cameraUi = new();
    private readonly ParentCore _core = new();
    private readonly ParentWorldOwner _worldOwner = new();
    private WorldState State => _worldOwner.State(this);
    private GameCoreState CoreState => _core.State(this);

    public override void _Process(double delta)
    {
        // Redraws unconditionally because ratings shift as the camera and birds move; _Draw itself
        // returns early when the overlay has nothing to show.
        QueueRedraw();
    }

    public override void _Draw()
    {
        var font = GetThemeFont("normal_font");
        var cameraUi = _cameraUi.GetOrNull(this);
        if (cameraUi is null) return;

        if (!State.Debug.LiveScoreEnabled) return;

        var aspectRatioRect = cameraUi.AspectRatioRect();
        var viewportScaleVector = CoreState.SerializedState.Settings.ViewportScaleVector();

        // Ratings are computed with a newly constructed SaveFile rather than the player's, so this
        // overlay writes nothing into the real save.
        foreach (var birdDescriptionWrapper in State.RateBirdsInView(aspectRatioRect, new SaveFile(), viewportScaleVector))
        {
            var point = State.WorldToScreenPosition(birdDescriptionWrapper.Description.BirdGlobalPosition, viewportScaleVector);
            // Birds with no screen projection are skipped entirely, including their markers.
            if (point is null) continue;

            var sizeRating = birdDescriptionWrapper.Description.CalculateSizeRating();
            // A non-qualifying bird shows just "X". Otherwise it shows centre and size ratings to
            // two decimals, pose and framing to one, and the star count.
            var text = !birdDescriptionWrapper.Description.QualifiesForPhoto()
                ? "X"
                : $"c{birdDescriptionWrapper.Description.CalculateCenterRating():F2} " +
                  $" s{sizeRating:F2} " +
                  $" p{birdDescriptionWrapper.Description.Pose.GetPoseRating():F1} f{birdDescriptionWrapper.Description.CalculateFramingRating():F1} stars: {birdDescriptionWrapper.Description.StarRating()}";

            DrawString(
                font,
                point.Value,
                text,
                modulate: Colors.Red,
                fontSize: 32
            );
            // Outline circles of width 5: radius 10 at the centre, radius 2 at the feet and head.
            DrawCircle(birdDescriptionWrapper.Description.CenterScreenPosition(aspectRatioRect), 10, Colors.OrangeRed, false, 5);
            DrawCircle(birdDescriptionWrapper.Description.FeetScreenPosition(aspectRatioRect), 2, Colors.OrangeRed, false, 5);
            DrawCircle(birdDescriptionWrapper.Description.HeadScreenPosition(aspectRatioRect), 2, Colors.OrangeRed, false, 5);
            DrawDashedLine(
                birdDescriptionWrapper.Description.FeetScreenPosition(aspectRatioRect),
                birdDescriptionWrapper.Description.HeadScreenPosition(aspectRatioRect),
                Colors.LightGreen,
                width: 3,
                dash: 10,
                aligned: true,
                antialiased: false
            );
        }
    }
}
