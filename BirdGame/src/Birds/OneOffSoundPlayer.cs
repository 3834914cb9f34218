/*
 * Frees this 3D audio player on the first frame it is not playing.
 */
using BirdGame.Core;
using Godot;

namespace BirdGame.Birds;

public partial class OneOffSoundPlayer : AudioStreamPlayer3D
{
    public override void _Process(double delta)
    {
        if (IsPlaying())
        {
            return;
        }

        QueueFree();
    }
}
