/*
 * Level root node that gives other code access to the BirdSpawnPath child through a cached lookup.
 */
using BirdGame.Birds;
using BirdGame.Core;
using BirdGame.Player;
using Godot;
using WelteVik.Generated;
using WelteVikGodot.Core;

namespace BirdGame.Objects
{
    public partial class LevelFunctional : Node3D
    {
        
        private readonly CachedNode<BirdSpawnPath> _spawnPath = new("BirdSpawnPath");
        public BirdSpawnPath SpawnPath => _spawnPath.Get(this);
    }
}
