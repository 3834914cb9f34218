/*
 * Times randomized sounds at a fixed position. UpdateAndPoll counts down by dt and returns a sound
 * when the countdown goes negative, otherwise null.
 */
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Core
{
    public class SoundIntervalPlayer
    {
        private readonly float _intervalBase;
        private readonly float _intervalVariance;
        /// <summary>
        /// Starts at zero, so the first poll with positive dt fires unless StartNewInterval runs
        /// first.
        /// </summary>
        private float _remainingTime;
        private readonly RandomizedSounds _sounds;

        public SoundIntervalPlayer(Vector3 position, RandomizedSoundsEnum sounds, float intervalBase, float intervalVariance)
        {
            _sounds = sounds.ReadOrDefault();
            Position = position;
            _intervalBase = intervalBase;
            _intervalVariance = intervalVariance;
        }

        public Vector3 Position { get; }

        public AudioStream? UpdateAndPoll(float dt)
        {
            _remainingTime -= dt;
            if (_remainingTime < 0)
            {
                StartNewInterval();
                // Returns null if no sound is chosen or it fails to load, but the interval
                // restarts anyway.
                return _sounds.GetSound()?.CachedResource.GetOrLoadOrNull();
            }

            return null;
        }

        public void StartNewInterval()
        {
            // For example, base 5 and variance 1 give a wait of about 4 to 6 seconds.
            _remainingTime = _intervalBase + Global.DirtyRandom.NextFloat(-_intervalVariance, _intervalVariance);
        }
    }
}
