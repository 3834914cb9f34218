// Stand-in for the Godot engine's C# API: FileAccess, reading and writing real files by res://, user:// or OS path.
using System.IO;
using System.Text;

namespace Godot;

public partial class FileAccess : RefCounted
{
    [Flags]
    public enum ModeFlags : long
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3,
        WriteRead = 7,
    }

    private FileStream _stream;

    private FileAccess(FileStream stream)
    {
        _stream = stream;
    }

    /// <summary>Opens the file, or returns null when it can't be opened.</summary>
    public static FileAccess Open(string path, ModeFlags flags)
    {
        string realPath = ProjectSettings.GlobalizePath(path);
        try
        {
            FileStream stream = flags switch
            {
                ModeFlags.Read => new FileStream(realPath, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite),
                ModeFlags.Write => new FileStream(realPath, FileMode.Create, System.IO.FileAccess.Write),
                ModeFlags.ReadWrite => new FileStream(realPath, FileMode.Open, System.IO.FileAccess.ReadWrite),
                _ => new FileStream(realPath, FileMode.Create, System.IO.FileAccess.ReadWrite),
            };
            return new FileAccess(stream);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>The rest of the file as UTF-8 text.</summary>
    public string GetAsText()
    {
        using var reader = new StreamReader(_stream, Encoding.UTF8, true, 4096, leaveOpen: true);
        return reader.ReadToEnd();
    }

    protected override void Dispose(bool disposing)
    {
        _stream?.Dispose();
        _stream = null;
        base.Dispose(disposing);
    }
}
