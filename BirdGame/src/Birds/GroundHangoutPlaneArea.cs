/*
 * Builds an animated hangout from this area's first collision shape when the node is ready. It
 * picks how random points are sampled from that shape by animation type, and registers the hangout
 * with the bird AI client. On leaving the tree it clears the sampler and unregisters the hangout
 * by id. If there is no shape or no sampler, nothing is registered and the exit step does nothing.
 */
using BirdGame.Core;
using BirdGameData.Core;
using Godot;
using WelteVik.Generated;
using WelteVikCore.Core;
using WelteVikGodot.Core;

namespace BirdGame.Birds;

public partial class GroundHangoutPlaneArea : HangoutArea
{
    [Export] private int _maxOccupants = 3;

    private Hangout _hangout;

    public override void _Ready2()
    {
        var collisionShape = FirstShapeNode();

        if (collisionShape == null)
        {
            return;
        }

        var animationType = _perchPointType.ReadOrDefault().AnimationType;

        // When no perch type can be read, the descriptor falls back to a wildcard.
        var perchDescriptor = _perchPointType.Read()?.Descriptor() ?? PerchPointDescriptor.Wildcard;

        var hangout = new AnimatedHangout(
            collisionShape.GenerateHangoutIdFromNodePath(),
            collisionShape.GlobalPosition,
            perchDescriptor,
            animationType,
            _maxOccupants
        );

        // Sampling from the top of the collider is the default; Soar samples inside it, and hover
        // and water-edge sample its sides.
        var sampleFunction = collisionShape.GetSampleFunctionForTopOfCollider();

        switch (animationType)
        {
            case BirdHangoutAnimation.Soar:
                sampleFunction = collisionShape.GetSampleFunctionWithinCollider();
                break;

            case BirdHangoutAnimation.HoverInPlace:
                sampleFunction = collisionShape.GetSampleFunctionForSideOfCollider();
                break;

            case BirdHangoutAnimation.WalkAlongEdgeOfWater:
                sampleFunction = collisionShape.GetSampleFunctionForSideOfCollider();
                break;

            case BirdHangoutAnimation.None:
            case BirdHangoutAnimation.BirdOfPrey:
            case BirdHangoutAnimation.Unknown:
                break;
        }

        if (sampleFunction == null)
        {
            return;
        }

        hangout.SetSampleFunction(sampleFunction);

        SetHangout(hangout);

        State.BirdAiClient.AddHangout(hangout);
        // Stored only after registration, so _ExitTree skips areas that never registered.
        _hangout = hangout;
    }

    public override void _ExitTree()
    {
        if (_hangout == null)
        {
            return;
        }

        _hangout.ClearSampleFunction();
        State.BirdAiClient.RemoveHangout(_hangout.Id);
    }
}
