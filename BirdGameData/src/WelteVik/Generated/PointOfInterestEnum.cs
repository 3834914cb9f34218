/*
 * Lists point-of-interest kinds as 32-bit unsigned constants whose values follow no order.
 */
namespace WelteVik.Generated
{
    public enum PointOfInterestEnum : uint
    {
    BingBongCave = 0xb6940120,
    BluffsBirdStatue = 0xd379ac68,
    Crewmate = 0x90562521,
    FallBirdStatue = 0x467e3ffa,
    Hexagon = 0xbb728eca,
    MarshCavePaintings = 0x36c1e821,
    Moyai = 0x7b9ce1bc,
    /// <summary>
    /// Zero, which is also the default for an unset field of this type.
    /// </summary>
    None = 0x0,
    Obelisk = 0x45c5db96,
    SleddingGame = 0x8bcfa50c,
    SnowBirdStatue = 0x3eea295d,
    }
}
