// Replaces the studio framework: file access below one root folder, with paths relative to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WelteVikCore.Core;

public partial interface IFileSystem
{
    /// <summary>Relative paths (with '/' separators) of the files below directory whose extension is extension ("*" for any).</summary>
    IEnumerable<string> GetFilesAt(string directory, string extension, bool recursive);

    string ReadFile(string path);
    byte[] ReadBytes(string path);

    /// <summary>Replaces the file's contents, making its folder if needed.</summary>
    void WriteToFile(string path, string contents);

    /// <summary>Adds contents and a line break to the end of the file, making it if needed.</summary>
    void AppendToFile(string path, string contents);

    void DeleteFile(string path);
    void CreateDirectory(string path);
}

public partial class RealFileSystem : IFileSystem
{
    private string Root { get; }

    public RealFileSystem(string root)
    {
        Root = Path.GetFullPath(root);
    }

    private string FullPath(string relativePath) => Path.GetFullPath(Path.Combine(Root, relativePath));

    public IEnumerable<string> GetFilesAt(string directory, string extension, bool recursive)
    {
        var folder = FullPath(directory);
        if (!Directory.Exists(folder))
        {
            return Array.Empty<string>();
        }

        var pattern = extension is "*" or "" ? "*" : "*." + extension.TrimStart('.');
        var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        return Directory.EnumerateFiles(folder, pattern, option)
            .Select(file => Path.GetRelativePath(Root, file).Replace('\\', '/'))
            .OrderBy(file => file, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>Empty when the file does not exist.</summary>
    public string ReadFile(string path)
    {
        var fullPath = FullPath(path);
        return File.Exists(fullPath) ? File.ReadAllText(fullPath) : string.Empty;
    }

    /// <summary>Empty when the file does not exist.</summary>
    public byte[] ReadBytes(string path)
    {
        var fullPath = FullPath(path);
        return File.Exists(fullPath) ? File.ReadAllBytes(fullPath) : Array.Empty<byte>();
    }

    public void WriteToFile(string path, string contents)
    {
        var fullPath = FullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        File.WriteAllText(fullPath, contents);
    }

    public void AppendToFile(string path, string contents)
    {
        var fullPath = FullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        File.AppendAllText(fullPath, contents + "\n");
    }

    public void DeleteFile(string path)
    {
        var fullPath = FullPath(path);
        if (File.Exists(fullPath))
        {
            File.Delete(fullPath);
        }
    }

    public void CreateDirectory(string path)
    {
        Directory.CreateDirectory(FullPath(path));
    }
}
