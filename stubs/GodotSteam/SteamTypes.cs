// Stand-in for the GodotSteam bindings: the result, record, enum and attribute types that the game names.
using System;

namespace GodotSteam;

public partial class SteamInitExResult
{
    public enum SteamInitExStatus
    {
        Ok = 0,
        FailedGeneric = 1,
        NoSteamClient = 2,
        VersionMismatch = 3,
    }

    public SteamInitExStatus Status { get; init; }

    public string Verbal { get; init; } = "";
}

/// <summary>One DLC of the running app, as Steam.GetDLCData lists it.</summary>
public partial class Dlc
{
    public uint AppId { get; init; }

    public bool Available { get; init; }

    public string Name { get; init; } = "";
}

public enum ChatRoomEnterResponse
{
    Success = 1,
    DoesntExist = 2,
    NotAllowed = 3,
    Full = 4,
    Error = 5,
}

[Flags]
public enum FriendFlag
{
    None = 0,
    Immediate = 4,
}

public enum GamepadTextInputMode
{
    Normal = 0,
    Password = 1,
}

public enum GamepadTextInputLineMode
{
    SingleLine = 0,
    MultipleLines = 1,
}

/// <summary>Marks a field or property that is published as the lobby data entry of the given key.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public partial class SteamLobbyField : Attribute
{
    public SteamLobbyField(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
