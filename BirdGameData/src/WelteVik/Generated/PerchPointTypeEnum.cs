namespace WelteVik.Generated
{
    /// <summary>
    /// Values are fixed uint ids, not sequential, so stored or serialized numbers must stay
    /// unchanged; None is zero.
    /// </summary>
    public enum PerchPointTypeEnum : uint
    {
    BirdOfPrayHighPoint = 0xd235bc73,
    Bush = 0x1d8bf065,
    HopOnGround = 0x3fbbf75b,
    HoverWithinVolume = 0x51f3b4e3,
    None = 0x0,
    Player = 0xf9ce0f34,
    Soaring = 0x456e6c0e,
    Tree = 0x4287ded7,
    Trunk = 0x95c6745b,
    WaddleOnGround = 0x82ab468a,
    Water = 0x54e8cb6a,
    /// <summary>
    /// Where migrating birds leave the map; not a place to perch.
    /// </summary>
    MigrationExit = 0xdb6b5fab,
    _Invalid = None,
    }
}
