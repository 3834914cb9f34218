using BirdGame.Birds;
using BirdGame.Core;
using BirdGame.Objects;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Tests;

public sealed partial class GameRun
{
    /// <summary>A run whose settings allow the developer console, as its settings toggle would.</summary>
    public static GameRun WithConsole() => new("{\"allow_console\": true}");

    public LineEdit ConsoleInput => Node<LineEdit>("/root/GameCore/DeveloperConsole/Layer/Root/PanelContainer/Stack/Input");

    /// <summary>What the console's message history shows.</summary>
    public string ConsoleLog => State.ConsoleLogHistory.ToString();

    /// <summary>
    /// Opens the console with its action (closing and reopening it if its line lost focus), types
    /// the command and submits it; returns what it printed.
    /// </summary>
    public string RunCommand(string command)
    {
        if (State.Debug.IsConsoleOpen && !ConsoleInput.HasFocus())
        {
            Press("console");
        }

        if (!State.Debug.IsConsoleOpen)
        {
            Press("console");
        }

        var before = ConsoleLog.Length;
        Type(command);
        Step();
        return ConsoleLog[before..];
    }

    /// <summary>
    /// Adds a woodland ground zone to the level where woodland birds land, as the level scene's
    /// BiomeZone and WanderZoneOwner would hold.
    /// </summary>
    public void AddWoodlandGround()
    {
        var level = State.GameScreenProvider.Value.World.GetChildren().OfType<LevelFunctional>().Single();
        var biome = new BiomeZone();
        biome.Set("_biomeResource", (long)BiomeEnum.Woodland);
        biome.AddChild(new CollisionShape3D { Shape = new SphereShape3D { Radius = 100 } });
        level.AddChild(biome);
        var ground = new WanderZoneOwner();
        ground.Set("_perchPointType", (long)PerchPointTypeEnum.HopOnGround);
        ground.AddChild(new CollisionShape3D { Shape = new BoxShape3D { Size = new Vector3(10, 1, 10) } });
        level.AddChild(ground);
        Step();
    }
}
