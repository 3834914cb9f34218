/*
 * Lists rarity tiers; NotSet aliases None, so both equal zero.
 */
namespace WelteVik.Generated
{
    public enum RarityEnum : uint
    {
    /// <summary>
    /// The N1 to N4 prefixes order the names but not the values: N4Epic is numerically smaller than
    /// N1Common.
    /// </summary>
    N1Common = 0x8be3989f,
    N2Uncommon = 0x902e8883,
    N3Rare = 0x6b791642,
    N4Epic = 0x24e9139a,
    None = 0x0,
    NotSet = None,
    }
}
