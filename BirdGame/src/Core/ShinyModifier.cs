namespace BirdGame.Core;

/// <summary>
/// Whether a bird spawned on purpose is shiny.
/// </summary>
public enum ShinyModifier
{
    GuaranteeNormal,
    GuaranteeShiny
}
