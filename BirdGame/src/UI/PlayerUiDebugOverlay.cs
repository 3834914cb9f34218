/*
 * Labels each bird with its id at its on-screen center while the debug id option is on. _Process
 * requests a redraw every frame, and _Draw then reads bird ids from the world's bird AI client. It
 * skips any bird without a real bird and projects the rest to the screen using the viewport scale
 * from the settings.
 */
using BirdGame.Core;
using Godot;

namespace BirdGame.UI;
public partial class PlayerUiDebugOverlay : Control
{
    private readonly ParentCore _core = new();
    private readonly ParentWorldOwner _worldOwner = new();
    private WorldState State => _worldOwner.State(this);
    private GameCoreState CoreState => _core.State(this);

    public override void _Process(double delta)
    {
        // A redraw every frame keeps the labels following moving birds. Without it, _Draw would
        // not rerun as positions change.
        QueueRedraw();
    }


    public override void _Draw()
    {
        var font = GetThemeFont("normal_font");
        if (State.Debug.ShowIdsEnabled)
        {
            var scale = CoreState.SerializedState.Settings.ViewportScaleVector();
            foreach (var id in State.BirdAiClient.AllBirdIds())
            {
                var realBird = State.BirdAiClient.GetBirdMarionette(id).RealBird;
                if (realBird is not null)
                {
                    var location = realBird.Visuals.CenterLocatorGlobalPosition;
                    var screenPosition = State.WorldToScreenPosition(location, scale);
                    // If WorldToScreenPosition gives no position, that bird gets no label.
                    if(screenPosition is {} position)
                        DrawString(font, position, $"{id}");
                }
                
            }
        }
        
    }
}
