// Stand-in for the Godot engine's C# API: DirAccess, real folders by res://, user:// or OS path.
using System;
using System.IO;
using System.Linq;

namespace Godot;

public partial class DirAccess : RefCounted
{
    private readonly string _path;

    private DirAccess(string path)
    {
        _path = path;
    }

    public static DirAccess Open(string path) =>
        Directory.Exists(ProjectSettings.GlobalizePath(path)) ? new DirAccess(path) : null;

    public static bool DirExistsAbsolute(string path) => Directory.Exists(ProjectSettings.GlobalizePath(path));

    public static Error MakeDirRecursiveAbsolute(string path)
    {
        Directory.CreateDirectory(ProjectSettings.GlobalizePath(path));
        return Error.Ok;
    }

    public static Error RemoveAbsolute(string path)
    {
        string realPath = ProjectSettings.GlobalizePath(path);
        if (File.Exists(realPath))
            File.Delete(realPath);
        else if (Directory.Exists(realPath))
            Directory.Delete(realPath);
        else
            return Error.FileNotFound;
        return Error.Ok;
    }

    public static string[] GetFilesAt(string path) =>
        Directory.GetFiles(ProjectSettings.GlobalizePath(path)).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();

    public static string[] GetDirectoriesAt(string path) =>
        Directory.GetDirectories(ProjectSettings.GlobalizePath(path)).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToArray();

    public string[] GetFiles() => GetFilesAt(_path);

    public string[] GetDirectories() => GetDirectoriesAt(_path);

    public bool FileExists(string path) => File.Exists(Resolve(path));

    public bool DirExists(string path) => Directory.Exists(Resolve(path));

    public Error MakeDirRecursive(string path)
    {
        Directory.CreateDirectory(Resolve(path));
        return Error.Ok;
    }

    public Error Remove(string path) => RemoveAbsolute(Resolve(path));

    private string Resolve(string path) =>
        path.Contains("://") || Path.IsPathRooted(path) ? ProjectSettings.GlobalizePath(path) : Path.Combine(ProjectSettings.GlobalizePath(_path), path);
}
