/*
 * Marks player controllers as in water while they overlap this area and spawns a splash at the
 * player's position on each entry and exit. Handlers are attached on entering the tree and
 * detached on leaving, so a re-added node does not subscribe twice.
 */
using BirdGame.Player;
using Godot;
using WelteVikGodot.Core;

namespace BirdGame.Core;

public partial class WaterArea : Area3D
{
    private readonly CachedPackedScene<WaterSplash> _waterSplashPrefab = new("res://Scenes/FunctionalObjects/WaterSplash.tscn");
    private readonly ParentWorldOwner _worldOwner = new();
    private WorldState State => _worldOwner.State(this);

    public override void _EnterTree()
    {
        BodyEntered += OnBodyEntered;
        BodyExited += OnBodyExited;
    }

    public override void _ExitTree()
    {
        BodyEntered -= OnBodyEntered;
        BodyExited -= OnBodyExited;
    }

    private void OnBodyEntered(Node3D body)
    {
        // Bodies that are not player controllers are ignored.
        if (body is PlayerController player)
        {
            SpawnSplash(player.GlobalPosition, true);
            player.IsInWater = true;
        }
    }

    private void OnBodyExited(Node3D body)
    {
        if (body is PlayerController player)
        {
            SpawnSplash(player.GlobalPosition, false);
            player.IsInWater = false;
        }
    }

    private void SpawnSplash(Vector3 position, bool isEnter)
    {
        var splash = _waterSplashPrefab.LoadAndInstantiate();
        // Set before spawning so the splash is configured as an entry or exit effect when it is
        // placed in the world.
        splash.IsEnter = isEnter;
        State.ClientSpawnNode(splash, position);
    }
}
