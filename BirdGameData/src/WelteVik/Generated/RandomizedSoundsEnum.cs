/*
 * Lists randomized sound sets as unsigned constants, with None at zero.
 */
namespace WelteVik.Generated
{
    public enum RandomizedSoundsEnum : uint
    {
    FallTreeRustle = 0x958eb05f,
    None = 0x0,
    TreeRustle = 0x460e67d2,
    WindHowl = 0x2986d526,
    }
}
