/*
 * Plays one randomly chosen clip from the exported list; a call made while a clip is still playing
 * does nothing, so it doesn't cut that clip off.
 */
using Godot;
using WelteVikCore;

namespace BirdGame.Core
{
    public partial class RandomizedSound3D : AudioStreamPlayer3D
    {
        [Export] private AudioStream[] _audioStreams = System.Array.Empty<AudioStream>();


        public void PlayRandom()
        {
            if (!IsPlaying())
            {
                var element = Global.DirtyRandom.GetRandomElementOrDefault(_audioStreams);

                Stream = element;

                Play();
            }
        }
    }
}
