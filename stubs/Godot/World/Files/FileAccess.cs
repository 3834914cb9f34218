// Stand-in for the Godot engine's C# API: FileAccess, reading and writing real files by res://, user:// or OS path.
using System;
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

    private static Error _lastOpenError = Error.Ok;

    private FileStream _stream;
    private readonly string _path;

    private FileAccess(FileStream stream, string path)
    {
        _stream = stream;
        _path = path;
    }

    /// <summary>Opens the file, or returns null (see <see cref="GetOpenError"/>).</summary>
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
            _lastOpenError = Error.Ok;
            return new FileAccess(stream, path);
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            _lastOpenError = Error.FileNotFound;
        }
        catch (UnauthorizedAccessException)
        {
            _lastOpenError = Error.FileNoPermission;
        }
        catch (IOException)
        {
            _lastOpenError = Error.FileCantOpen;
        }
        return null;
    }

    public static Error GetOpenError() => _lastOpenError;

    public static bool FileExists(string path) => File.Exists(ProjectSettings.GlobalizePath(path));

    public static string GetFileAsString(string path)
    {
        string realPath = ProjectSettings.GlobalizePath(path);
        return File.Exists(realPath) ? File.ReadAllText(realPath) : "";
    }

    public static byte[] GetFileAsBytes(string path)
    {
        string realPath = ProjectSettings.GlobalizePath(path);
        return File.Exists(realPath) ? File.ReadAllBytes(realPath) : Array.Empty<byte>();
    }

    public string GetPath() => _path;

    public string GetPathAbsolute() => ProjectSettings.GlobalizePath(_path);

    public bool IsOpen() => _stream != null;

    public ulong GetLength() => (ulong)_stream.Length;

    public ulong GetPosition() => (ulong)_stream.Position;

    public void Seek(ulong position) => _stream.Position = (long)position;

    public bool EofReached() => _stream.Position >= _stream.Length;

    /// <summary>The rest of the file as UTF-8 text.</summary>
    public string GetAsText()
    {
        using var reader = new StreamReader(_stream, Encoding.UTF8, true, 4096, leaveOpen: true);
        return reader.ReadToEnd();
    }

    public string GetLine()
    {
        var bytes = new System.Collections.Generic.List<byte>();
        int b;
        while ((b = _stream.ReadByte()) != -1 && b != '\n')
            bytes.Add((byte)b);
        return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
    }

    public byte[] GetBuffer(long length)
    {
        var buffer = new byte[Math.Min(length, _stream.Length - _stream.Position)];
        int read = _stream.Read(buffer, 0, buffer.Length);
        return read == buffer.Length ? buffer : buffer[..read];
    }

    public bool StoreString(string text)
    {
        StoreBuffer(Encoding.UTF8.GetBytes(text));
        return true;
    }

    public bool StoreLine(string line) => StoreString(line + "\n");

    public bool StoreBuffer(byte[] buffer)
    {
        _stream.Write(buffer, 0, buffer.Length);
        return true;
    }

    public void Flush() => _stream.Flush();

    public void Close()
    {
        _stream?.Dispose();
        _stream = null;
    }
}
