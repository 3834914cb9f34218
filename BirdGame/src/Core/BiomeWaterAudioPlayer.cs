/*
 * On ready, takes the water environmental sound of the first biome reported at this node's global
 * position and loops it, or logs an error when there is none.
 */
using System.Linq;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Core
{
    public partial class BiomeWaterAudioPlayer : AudioStreamPlayer3D
    {
        private readonly ParentWorldOwner _parentWorld = new();
        private WorldState State => _parentWorld.State(this);

        public override void _Ready()
        {
            var biome = State
                .BirdAiClient
                .GetBiomesOfPoint(GlobalPosition)
                .FirstOrDefault();

            Stream = biome.ReadOrDefault().WaterEnvironmentalSound;

            if (Stream is not null)
            {
                // Starts at a random offset within the stream length; later loops, via Finished,
                // restart from the beginning.
                Play(Global.DirtyRandom.NextFloat() * (float)Stream.GetLength());
                Finished += () => Play();
                LocalClient.Print($"{Name} belongs to {biome}");
            }
            else
            {
                LocalClient.Error($"{Name} belongs to {biome} but there is no ambient water sound to play");
            }
        }
    }
}
