/*
 * At startup, this builds a single-occupant trunk hangout from the area's first shape node. It
 * uses the shape's global position, an id from its node path, and the configured perch descriptor,
 * or a wildcard if none is set. It then registers the hangout with the bird AI client and removes
 * it on exiting the tree.
 */
using BirdGame.Core;
using Godot;
using WelteVik.Generated;

namespace BirdGame.Birds;

[GlobalClass]
public partial class TrunkHangoutArea : HangoutArea
{
    
    private TrunkHangout? _hangout;
    
    public override void _Ready2()
    {
        var shape = FirstShapeNode();
        if (shape == null) return;
        var canonicalPosition = shape.GlobalPosition;
        _hangout = new TrunkHangout(GameConstants.GenerateHangoutIdFromNodePath(shape),
            canonicalPosition, _perchPointType.Read()?.Descriptor() ?? BirdGameData.Core.PerchPointDescriptor.Wildcard);
        var sampleFunctionForSide = GameConstants.GetSampleFunctionForSideOfCollider(shape);
        // Without a side sample function, the hangout is built but neither attached here nor
        // registered.
        if (sampleFunctionForSide == null) return;
        _hangout.SetSampleFunction(sampleFunctionForSide);
        SetHangout(_hangout);
        State.BirdAiClient.AddHangout(_hangout);
    }

    public override void _ExitTree()
    {
        if(_hangout != null)
            State.BirdAiClient.RemoveHangout(_hangout.Id);
    }
}
