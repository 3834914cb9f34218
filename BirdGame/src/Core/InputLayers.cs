/*
 * Holds two SecretInput instances, one per named input layer, each created once.
 */
using JetBrains.Annotations;

namespace BirdGame.Core;

[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
public class InputLayers
{
    public SecretInput NormalWorld { get; } = new();
    public SecretInput Raw { get; } = new();
}
