/*
 * Turns each Path3D child into a branch hangout when the node is ready. A sphere hangout area
 * spanning the path's endpoints is attached to the path. A PerchBranch whose sampler walks along
 * the curve is registered with the bird AI client. The ids are kept so that every branch is
 * unregistered on exit.
 */
using System.Collections.Generic;
using System.Linq;
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Birds;

public partial class PerchBranchOwner : Node3D
{
    private readonly List<uint> _ids = [];
    private readonly ParentWorldOwner _parentWorld = new();

    [Export] private PerchPointTypeEnum _perchPointType;
    private WorldState State => _parentWorld.State(this);

    public override void _Ready()
    {
        foreach (var path3D in GetChildren().OfType<Path3D>().ToList())
        {
            var hangoutId = path3D.GenerateHangoutIdFromNodePath();

            var start = path3D.ToGlobal(path3D.Curve.SampleBaked(0));
            var end = path3D.ToGlobal(path3D.Curve.SampleBaked(path3D.Curve.GetBakedLength()));

            var shape = new SphereShape3D();
            // The radius is half the straight-line distance between the ends, centred at the
            // midpoint; ends 4 units apart give a sphere of radius 2.
            shape.Radius = start.DistanceTo(end) / 2;

            var position = (end + start) / 2;
            var hangoutArea = new HangoutArea();
            var collisionShape = new CollisionShape3D();
            collisionShape.Shape = shape;
            hangoutArea.AddChild(collisionShape);
            path3D.AddChild(hangoutArea);
            collisionShape.DebugColor = Colors.DarkCyan;
            collisionShape.DebugFill = true;
            collisionShape.SetDeferred(Node3D.PropertyName.GlobalPosition, position);

            _ids.Add(hangoutId);

            var perchPoint = new PerchBranch(hangoutId,
                _perchPointType.Read()?.Descriptor() ?? PerchPointDescriptor.Wildcard, start);


            hangoutArea.SetHangout(perchPoint);

            // The sampler captures this offset, so each call moves on from the last point by 1
            // plus a random float and wraps at the curve's baked length.
            var offset = 0f;

            perchPoint.SetSampleFunction(random =>
            {
                offset += 1f + random.NextFloat();
                offset %= path3D.Curve.GetBakedLength();
                return path3D.ToGlobal(path3D.Curve.SampleBaked(offset));
            });
            State.BirdAiClient.AddHangout(perchPoint);
        }
    }

    public override void _ExitTree()
    {
        foreach (var id in _ids)
        {
            State.BirdAiClient.RemoveHangout(id);
        }
    }
}
