/*
 * Lists seed kinds SeedA to SeedJ as unsigned constants, plus None at zero.
 */
namespace WelteVik.Generated
{
    public enum SeedTypeEnum : uint
    {
    None = 0x0,
    /// <summary>
    /// The values are not in letter order, so sorting by value will not keep SeedA to SeedJ in
    /// sequence.
    /// </summary>
    SeedA = 0x456ad9bd,
    SeedB = 0x97c4efdb,
    SeedC = 0x3f518d12,
    SeedD = 0x5d164409,
    SeedE = 0xd79e2d46,
    SeedF = 0x529ca9c8,
    SeedG = 0xb5353cfb,
    SeedH = 0x2a12ce03,
    SeedI = 0xda81a52,
    SeedJ = 0xede9b1d0,
    }
}
