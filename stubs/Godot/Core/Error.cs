// Stand-in for the Godot engine's C# API: the global Error enum.
namespace Godot;

public enum Error : long
{
    Ok = 0,
    Failed = 1,
    Unavailable = 2,
    Unconfigured = 3,
    FileNotFound = 7,
    FileNoPermission = 10,
    FileCantOpen = 12,
    FileCantWrite = 13,
    FileUnrecognized = 15,
    FileCorrupt = 16,
    CantCreate = 20,
    AlreadyInUse = 22,
    CantConnect = 25,
    ConnectionError = 27,
    InvalidData = 30,
    InvalidParameter = 31,
}
