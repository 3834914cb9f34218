/*
 * Declares one member, None, so the only named value is zero.
 */
namespace WelteVik.Generated
{
    public enum UnknownConfigEnum : uint
    {
    None = 0x0,
    }
}
