using BirdGame.Birds;
using BirdGame.Core;
using BirdGame.Objects;
using BirdGameData.Serialization;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Tests;

/// <summary>Steps of the world's tests: a hosted game to play in, and the bird places a level scene would hold.</summary>
public sealed partial class GameRun
{
    public const string WorldPath = "/root/GameCore/GameScreen/WorldViewport/World";

    public WorldState World => State.WorldState;

    /// <summary>Answers the first-start telemetry question, so the world hears the player's input, then hosts a game.</summary>
    public GameScreen PlayHostedGame()
    {
        Click("/root/GameCore/PopupContainer/PopupRoot/TelemetryModal/Panel/VBoxContainer/HBoxContainer/Deny");
        return HostGame();
    }

    /// <summary>
    /// A hosted game with auto-spawn off (the console's autospawn) and the birds that came before gone, in a level
    /// whose two biome zones both cover the middle.
    /// </summary>
    public void PlayInQuietLevel()
    {
        PlayHostedGame();
        World.Debug.AutoSpawnEnabled = false;
        if (!StepUntil(() => !World.BirdAiClient.AllBirdIds().Any()))
        {
            throw new InvalidOperationException("the birds did not leave");
        }

        AddBiomeZone(BiomeEnum.Woodland, Vector3.Zero);
        AddBiomeZone(BiomeEnum.Blossom, Vector3.Zero);
    }

    /// <summary>Puts the item, with the quantity given if it is a consumable, in the last hotbar slot and selects it.</summary>
    public void Hold(ItemId item, int quantity = 0)
    {
        var inventory = State.SerializedState.SaveFile.Inventory;
        if (quantity > 0)
        {
            inventory.GrantConsumable(item, quantity);
        }
        else
        {
            inventory.GrantItem(item);
        }

        inventory.SetHotbarSlot(2, item);
        Press("item_3");
    }

    public LevelFunctional Level => Node<Node>(WorldPath).GetChildren().OfType<LevelFunctional>().Single();

    /// <summary>Adds a node to the level as its scene would hold it, with its exported fields set, and lets a frame pass.</summary>
    public T AddToLevel<T>(T node, Vector3 position = default, params (string Field, Variant Value)[] exports) where T : Node3D
    {
        foreach (var (field, value) in exports)
        {
            node.Set(field, value);
        }

        node.Position = position;
        Level.AddChild(node);
        Step();
        return node;
    }

    /// <summary>A biome zone (a sphere around the point), as a level scene has one per biome.</summary>
    public BiomeZone AddBiomeZone(BiomeEnum biome, Vector3 center, float radius = 50)
    {
        var zone = new BiomeZone();
        zone.AddChild(new CollisionShape3D { Shape = new SphereShape3D { Radius = radius } });
        return AddToLevel(zone, center, ("_biomeResource", (uint)biome));
    }

    /// <summary>A branch of the perch type from one point to another, as a PerchBranchOwner in a level scene holds one.</summary>
    /// <returns>The branch's hangout area, which holds its PerchBranch.</returns>
    public HangoutArea AddBranch(Vector3 from, Vector3 to, PerchPointTypeEnum type = PerchPointTypeEnum.Tree)
    {
        var curve = new Curve3D();
        curve.AddPoint(from);
        curve.AddPoint(to);
        var owner = new PerchBranchOwner();
        var path = new Path3D { Name = "Branch", Curve = curve };
        owner.AddChild(path);
        AddToLevel(owner, default, ("_perchPointType", (uint)type));
        return path.GetChildren().OfType<HangoutArea>().Single();
    }
}
