// Stand-in for the Godot engine's C# API: ZipPacker, writing real zip archives.
using System.IO;
using System.IO.Compression;

namespace Godot;

public partial class ZipPacker : RefCounted
{
    public enum ZipAppend : long
    {
        Create = 0,
        CreateAfter = 1,
        AddInZip = 2,
    }

    private ZipArchive _archive;
    private Stream _entry;

    public Error Open(string path, ZipAppend append = ZipAppend.Create)
    {
        string realPath = ProjectSettings.GlobalizePath(path);
        try
        {
            // CreateAfter is handled like Create here and overwrites the file; Godot would write
            // the archive after the file's existing contents.
            FileStream stream = append == ZipAppend.AddInZip
                ? new FileStream(realPath, FileMode.Open, System.IO.FileAccess.ReadWrite)
                : new FileStream(realPath, FileMode.Create, System.IO.FileAccess.ReadWrite);
            _archive = new ZipArchive(stream, append == ZipAppend.AddInZip ? ZipArchiveMode.Update : ZipArchiveMode.Create);
            return Error.Ok;
        }
        catch (IOException)
        {
            return Error.FileCantOpen;
        }
    }

    public Error StartFile(string path)
    {
        if (_archive == null)
            return Error.Failed;
        _entry?.Dispose();
        _entry = _archive.CreateEntry(path).Open();
        return Error.Ok;
    }

    public Error WriteFile(byte[] data)
    {
        if (_entry == null)
            return Error.Failed;
        _entry.Write(data, 0, data.Length);
        return Error.Ok;
    }

    public Error CloseFile()
    {
        if (_entry == null)
            return Error.Failed;
        _entry.Dispose();
        _entry = null;
        return Error.Ok;
    }

    public Error Close()
    {
        if (_archive == null)
            return Error.Failed;
        _entry?.Dispose();
        _entry = null;
        _archive.Dispose();
        _archive = null;
        return Error.Ok;
    }
}
