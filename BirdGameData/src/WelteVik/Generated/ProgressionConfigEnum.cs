/*
 * Lists progression configs; None is zero, the default for unset fields.
 */
namespace WelteVik.Generated
{
    public enum ProgressionConfigEnum : uint
    {
    GooseLakeProgression = 0xf6c1abe,
    None = 0x0,
    }
}
