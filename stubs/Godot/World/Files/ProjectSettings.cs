// Stand-in for the Godot engine's C# API: ProjectSettings, which turns res:// and user:// paths into real ones.
using System;
using System.IO;

namespace Godot;

public static partial class ProjectSettings
{
    private static string _resourcePath;
    private static string _userPath;
    private static string _userPathSource;

    /// <summary>
    /// The folder that holds project.godot: looked for from the current directory and the app's base directory,
    /// walking up, in each folder and its direct subfolders.
    /// </summary>
    internal static string ResourcePath => _resourcePath ??= FindResourcePath();

    /// <summary>The folder named by BIRDGAME_USER_DIR, else Godot's user-data folder for the project's name.</summary>
    internal static string UserPath
    {
        get
        {
            // Read each time: a test host points each run of the game at a folder of its own.
            string fromEnvironment = System.Environment.GetEnvironmentVariable("BIRDGAME_USER_DIR");
            if (_userPath != null && fromEnvironment == _userPathSource)
                return _userPath;
            _userPathSource = fromEnvironment;
            string path = !string.IsNullOrEmpty(fromEnvironment)
                ? fromEnvironment
                : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile),
                    ".local", "share", "godot", "app_userdata", ReadProjectName());
            Directory.CreateDirectory(path);
            return _userPath = Path.GetFullPath(path);
        }
    }

    public static string GlobalizePath(string path)
    {
        if (path.StartsWith("res://", StringComparison.Ordinal))
            return Path.Combine(ResourcePath, path["res://".Length..]);
        if (path.StartsWith("user://", StringComparison.Ordinal))
            return Path.Combine(UserPath, path["user://".Length..]);
        return path;
    }

    private static string FindResourcePath()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
        {
            for (var directory = new DirectoryInfo(start); directory != null; directory = directory.Parent)
            {
                if (File.Exists(Path.Combine(directory.FullName, "project.godot")))
                    return directory.FullName;
                foreach (DirectoryInfo child in SafeSubdirectories(directory))
                {
                    if (File.Exists(Path.Combine(child.FullName, "project.godot")))
                        return child.FullName;
                }
            }
        }
        return Directory.GetCurrentDirectory();
    }

    private static DirectoryInfo[] SafeSubdirectories(DirectoryInfo directory)
    {
        try
        {
            return directory.GetDirectories();
        }
        catch (Exception e) when (e is UnauthorizedAccessException or IOException)
        {
            return Array.Empty<DirectoryInfo>();
        }
    }

    /// <summary>config/name from project.godot.</summary>
    private static string ReadProjectName()
    {
        string projectFile = Path.Combine(ResourcePath, "project.godot");
        if (File.Exists(projectFile))
        {
            foreach (string line in File.ReadLines(projectFile))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("config/name=", StringComparison.Ordinal))
                    return trimmed["config/name=".Length..].Trim('"');
            }
        }
        return "Godot";
    }
}
