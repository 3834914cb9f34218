/*
 * Outhouse whose door opens when the first player enters its interaction volume and closes once
 * the last one leaves. A set of nearby players counts who is inside, and each door change plays
 * its animation and a random sound.
 */
using BirdGame.Core;
using BirdGame.Player;
using Godot;
using WelteVikGodot.Core;
using System.Collections.Generic;

namespace BirdGame.Objects
{
    public partial class Outhouse : Node3D
    {
        private readonly CachedNode<AnimationPlayer> _animationPlayer = new("AnimationPlayer");
        private readonly CachedNode<RandomizedSound3D> _openDoorSound = new("OpenSound");
        private readonly CachedNode<RandomizedSound3D> _closeDoorSound = new("CloseSound");
        private readonly CachedNode<Area3D> _interactDistanceVolume = new("InteractDistanceVolume");
        private Area3D InteractDistanceVolume => _interactDistanceVolume.Get(this);
        private AnimationPlayer OuthouseAnimationPlayer => _animationPlayer.Get(this);
        /// <summary>
        /// Players currently inside the volume; a set, so a player counted twice is stored once.
        /// </summary>
        private readonly HashSet<PlayerController> _playersNearby = new();

        public override void _Ready()
        {
            InteractDistanceVolume.Monitoring = true;
            InteractDistanceVolume.BodyEntered += OnBodyEntered;
            InteractDistanceVolume.BodyExited += OnBodyExited;
        }

        private void OnBodyEntered(Node3D body)
        {
            if (body is PlayerController playerController)
            {
                // The count is checked before adding, so only the first player to enter opens the
                // door; later arrivals only join the set.
                if(_playersNearby.Count == 0)
                {
                    ToggleDoor(true);
                }
                _playersNearby.Add(playerController);
            }
        }

        private void OnBodyExited(Node3D body)
        {
            if (body is PlayerController playerController)
            {
                // Removal comes first, so the door closes only when the departing player was the
                // last one in the set.
                _playersNearby.Remove(playerController);
                if(_playersNearby.Count == 0)
                {
                    ToggleDoor(false);
                }
            }
        }

        /// <summary>
        /// Opening returns early so that only the close animation and sound play when shouldBeOpen
        /// is false.
        /// </summary>
        private void ToggleDoor(bool shouldBeOpen)
        {
            if (shouldBeOpen)
            {
                OuthouseAnimationPlayer.Play("door_open");
                _openDoorSound.Get(this).PlayRandom();
                return;
            }
            OuthouseAnimationPlayer.Play("door_close");
            _closeDoorSound.Get(this).PlayRandom();
        }
    }
    
}
