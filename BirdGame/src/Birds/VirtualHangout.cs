/*
 * Base for hangouts with no place in the world, fixed to id zero, origin and default descriptor.
 */
using BirdGame.Core;
using WelteVikCore.Core;
using BirdGameData.Core;
using Godot;

namespace BirdGame.Birds;

public abstract class VirtualHangout() : Hangout(0, Vector3.Zero, default)
{
    public override string ToString() => GetType().Name + " (Virtual)";
}
