/*
 * Draws an editing overlay over a 3D view of a single bird. Once Initialize has supplied the
 * bird's visuals and the camera, each _Draw rates a virtual bird built from those visuals to find
 * its on-screen height, projects the center, feet and head locators to screen space, and draws
 * marker circles, a dashed feet-to-head line, guide lines dividing the view into thirds and a
 * label with animation state and body direction. Nothing is drawn before both fields are set.
 */
using BirdGame.Birds;
using BirdGameData.Serialization;
using Godot;
using System.Linq;

namespace BirdGame.Core
{
    public partial class BirdCenterAndSizeEditorOverlay : Control
    {
        BirdVisuals _birdVisuals;
        Godot.Camera3D _camera;

        public void Initialize(BirdVisuals birdVisuals, Godot.Camera3D camera)
        {
            _birdVisuals = birdVisuals;
            _camera = camera;
        }

        public override void _Draw()
        {
            if (_birdVisuals is null)
                return;
            if (_camera is null)
                return;

            var size = Size;
            // The width serves as the extent on both axes, so the guides assume a square control;
            // a 600-pixel width puts guide lines at 200 and 400 on each axis.
            float cameraDiameter = size.X;


            var bird = new VirtualBird(_birdVisuals.Species, _birdVisuals);
            // Rates only this one bird, against the control's own rectangle and with a fresh
            // SaveFile, so the preview reuses the game's size rating.
            var birdDesc = WorldState.RateBirdsStatic(new Rect2(Vector2.Zero, size), new SaveFile(), _camera, GetViewport().GetWorld3D(), [], Vector2.One, [bird]).FirstOrDefault();
            // The height fraction scales by the width: 0.25 of 600 pixels gives 150, drawn below
            // as a radius-75 circle around the center.
            float birdHeightPixels = birdDesc.Description.CalculateOnScreenHeightPercent() * cameraDiameter;

            var center = WorldState.StaticWorldToScreenPosition(_birdVisuals.CenterLocatorGlobalPosition, _camera, Vector2.One);
            var defaultFont = GetThemeFont("normal_font");

            if (center is not null)
            {
                DrawCircle(center.Value, birdHeightPixels / 2, Colors.LightGreen, false, 1, true);
                DrawCircle(center.Value, 5, Colors.LightGreen, false, 1, true);

                // A locator that fails to project falls back to the control's top-left corner.
                var feet = WorldState.StaticWorldToScreenPosition(_birdVisuals.FeetLocatorGlobalPosition, _camera, Vector2.One) ?? Vector2.Zero;
                var head = WorldState.StaticWorldToScreenPosition(_birdVisuals.HeadLocatorGlobalPosition, _camera, Vector2.One) ?? Vector2.Zero;
                DrawCircle(feet, 5, Colors.OrangeRed, false, 3, true);
                DrawCircle(head, 5, Colors.Cyan, false, 3, true);

                float dashLength = 5;

                DrawDashedLine(feet, head, Colors.Lavender, 3, dashLength, true, false);

                var gridSnappingLineColor = Colors.White;
                gridSnappingLineColor.A = 0.5f;

                DrawDashedLine(new Vector2(cameraDiameter * (1 / 3.0f), 0), new Vector2(cameraDiameter * (1 / 3.0f), cameraDiameter), gridSnappingLineColor, 1, dashLength, true, true);
                DrawDashedLine(new Vector2(cameraDiameter * (1 / 3.0f) * 2, 0), new Vector2(cameraDiameter * (1 / 3.0f) * 2, cameraDiameter), gridSnappingLineColor, 1, dashLength, true, true);
                DrawDashedLine(new Vector2(0, cameraDiameter * (1 / 3.0f)), new Vector2(cameraDiameter, cameraDiameter * (1 / 3.0f)), gridSnappingLineColor, 1, dashLength, true, true);
                DrawDashedLine(new Vector2(0, cameraDiameter * (1 / 3.0f) * 2), new Vector2(cameraDiameter, cameraDiameter * (1 / 3.0f) * 2), gridSnappingLineColor, 1, dashLength, true, true);

                // Draw debug info
                DrawString(defaultFont, Vector2.Zero, $"{_birdVisuals.AnimationState}, {_birdVisuals.Pose.BodyDirection}", HorizontalAlignment.Left, -1, 16, Colors.White);
            }

        }
    }
}
