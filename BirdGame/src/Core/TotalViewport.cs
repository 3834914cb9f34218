/*
 * Registers this viewport with the shared State once it is ready.
 */
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class TotalViewport : ScreenSizeViewport {
    public override void _Ready2() {
        State.SetTotalViewport(this);
    }
}
