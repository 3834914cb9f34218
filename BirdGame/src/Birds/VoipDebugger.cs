/*
 * Debug overlay that shows when the shared debug state's connection flag is set and then redraws
 * every frame. Each frame it also decrements the voice pending-sample count, whether or not it is
 * visible. Drawing lists voice peers, then heartbeat entries from a World found under the parent.
 */
using Godot;
using System;
using BirdGame.Core;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Birds;

public partial class VoipDebugger : Godot.Control
{
    private readonly ParentCore _parentCore = new();
    private World _world;

    private GameCoreState CoreState => _parentCore.State(this);
    
    public override void _Process(double delta)
    {
        if (CoreState.Debug.ShowConnection)
        {
            Visible = true;
            QueueRedraw();
        }
        else Visible = false;
        
        // Runs every frame even while hidden, so the count keeps dropping with the overlay off.
        CoreState.Voice.DecrementPendingSamples();
    }

    public override void _Draw()
    {
        var font = GetThemeFont("normal_font");
        var drawPosition = new Vector2(0, font.GetHeight() / 2 + 32);

        // Searches again whenever the cached world is not valid, so a replaced World is found on
        // the next draw.
        if (!_world.IsValid())
            _world = GetParent().FindInDescendants<World>();

        var hb = _world?.HeartbeatMonitor;
        // One row counter for both loops, so heartbeat rows continue below the voice rows.
        int i = 0;
        foreach (var (peer, value) in CoreState.Voice.GetDebugInformation())
        {
            var name = peer;

            // Numeric peer keys are looked up in the player list; other keys are shown as they
            // are.
            if (int.TryParse(peer, out var pi))
                name = CoreState.WorldState?.PlayerList.GetNameOfPeer(pi);

            Action<string> draw = s =>
                DrawString(font, Vector2.Zero + drawPosition + new Vector2(0, font.GetHeight() * i), s);

            var connection = value == 0 ? "No Data" : "Transmitting";
            draw($"Voice {name} : {connection}");

            i++;
        }

        if (hb != null)
        {
            foreach (var (id, entry) in hb.GetDebugInformation())
            {
                Action<string> draw = s =>
                    DrawString(font, Vector2.Zero + drawPosition + new Vector2(0, font.GetHeight() * i), s);

                // Kept when the heartbeat entry is null.
                var connection = "MISSING!";


                if (entry != null)
                {
                    var secs = (TimeUtilities.TimeNowMilliseconds() - entry.Value.ReceivedTime) / 1000f;

                    // For example, a heartbeat received 2000 ms ago gives 2.0 seconds and is
                    // reported as unstable.
                    if (secs < 1.5f)
                        connection = "Stable";
                    else
                        connection = $"Unstable! Waited for: {secs} seconds!";
                }

                draw($"Connection to {SteamWrapper.Instance.GetFriendPersonaName(id)} : {connection}");

                i++;
            }
        }
    }
}
