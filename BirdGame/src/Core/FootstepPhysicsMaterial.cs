/*
 * Physics material that stores a footstep sound choice as an editor enum and converts it on each
 * read.
 */
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Core;

[GlobalClass]
public partial class FootstepPhysicsMaterial : PhysicsMaterial
{
    public FootstepSounds FootstepSounds => _footstepSounds.ReadOrDefault();

    [Export]
    private FootstepSoundsEnum _footstepSounds;
}
