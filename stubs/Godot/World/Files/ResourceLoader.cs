// Stand-in for the Godot engine's C# API: ResourceLoader. Images, scenes and other files that exist load from disk;
// art, sound and scenes that the project doesn't ship load as blank placeholders of the asked type.
using System.IO;
using System.Reflection;

namespace Godot;

public static partial class ResourceLoader
{
    public enum ThreadLoadStatus : long
    {
        InvalidResource = 0,
        InProgress = 1,
        Failed = 2,
        Loaded = 3,
    }

    public enum CacheMode : long
    {
        Ignore = 0,
        Reuse = 1,
        Replace = 2,
        IgnoreDeep = 3,
        ReplaceDeep = 4,
    }

    private static readonly HashSet<string> ImageExtensions = new() { ".png", ".webp", ".jpg", ".jpeg", ".svg", ".bmp", ".tga" };
    private static readonly HashSet<string> AudioExtensions = new() { ".wav", ".ogg", ".mp3" };
    private static readonly HashSet<string> SceneExtensions = new() { ".tscn", ".scn" };
    private static readonly HashSet<string> OtherResourceExtensions = new() { ".tres", ".res", ".gdshader", ".material", ".mesh", ".anim", ".ttf", ".otf", ".fontdata", ".obj", ".glb", ".gltf", ".fbx", ".blend" };

    private static readonly Dictionary<string, Resource> _cache = new();
    private static readonly Dictionary<string, Resource> _threaded = new();

    public static Resource Load(string path, string typeHint = "", CacheMode cacheMode = CacheMode.Reuse) =>
        Load(path, TypeFor(path, typeHint), cacheMode);

    public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
    {
        Type type = typeof(T);
        if (type == typeof(Resource) || type.IsAbstract || type.IsInterface || !typeof(Resource).IsAssignableFrom(type))
            type = TypeFor(path, typeHint);
        return Load(path, type, cacheMode) as T;
    }

    /// <summary>True for a file that exists, and for any res:// art, sound, scene or resource path (which loads as a placeholder when missing).</summary>
    public static bool Exists(string path, string typeHint = "")
    {
        if (File.Exists(ProjectSettings.GlobalizePath(path)))
            return true;
        return path.StartsWith("res://", StringComparison.Ordinal) && IsResourceExtension(Path.GetExtension(path).ToLowerInvariant());
    }

    /// <summary>Loads at once; the result waits for <see cref="LoadThreadedGet"/>.</summary>
    public static Error LoadThreadedRequest(string path, string typeHint = "", bool useSubThreads = false, CacheMode cacheMode = CacheMode.Reuse)
    {
        if (!Exists(path, typeHint))
            return Error.FileNotFound;
        Resource resource = Load(path, typeHint, cacheMode);
        lock (_threaded)
            _threaded[path] = resource;
        return Error.Ok;
    }

    public static ThreadLoadStatus LoadThreadedGetStatus(string path, Collections.Array progress = null)
    {
        bool requested;
        lock (_threaded)
            requested = _threaded.TryGetValue(path, out Resource resource) && resource != null;
        if (requested && progress != null)
        {
            progress.Clear();
            progress.Add(1.0);
        }
        return requested ? ThreadLoadStatus.Loaded : ThreadLoadStatus.InvalidResource;
    }

    public static Resource LoadThreadedGet(string path)
    {
        lock (_threaded)
        {
            if (!_threaded.Remove(path, out Resource resource))
                return null;
            return resource;
        }
    }

    private static Resource Load(string path, Type type, CacheMode cacheMode)
    {
        // IgnoreDeep and ReplaceDeep act here like Ignore and Replace, because nothing loaded has
        // sub-resources to reload. A cached entry is reused only when it fits the requested type.
        bool useCache = cacheMode is CacheMode.Reuse or CacheMode.Replace or CacheMode.ReplaceDeep;
        if (cacheMode == CacheMode.Reuse)
        {
            lock (_cache)
            {
                if (_cache.TryGetValue(path, out Resource cached) && type.IsInstanceOfType(cached))
                    return cached;
            }
        }
        Resource resource = Read(path, type);
        if (resource == null)
            return null;
        resource.ResourcePath = path;
        if (useCache)
        {
            lock (_cache)
                _cache[path] = resource;
        }
        return resource;
    }

    /// <summary>The file's contents where the stand-in can read them, else a blank instance of <paramref name="type"/>.</summary>
    private static Resource Read(string path, Type type)
    {
        string realPath = ProjectSettings.GlobalizePath(path);
        string extension = Path.GetExtension(path).ToLowerInvariant();
        bool exists = File.Exists(realPath);
        if (!exists && !(path.StartsWith("res://", StringComparison.Ordinal) && IsResourceExtension(extension)))
            return null;
        // Only existing .png and .webp files are read from disk. Any other existing file,
        // including .jpg, scenes and .tres, falls through to a blank instance of the type, where
        // Godot would load its contents.
        if (exists && extension is ".png" or ".webp")
        {
            Image image = Image.LoadFromFile(path);
            if (image != null)
            {
                if (type.IsAssignableFrom(typeof(Image)))
                    return image;
                if (type.IsAssignableFrom(typeof(ImageTexture)))
                    return ImageTexture.CreateFromImage(image);
            }
        }
        return (Resource)Activator.CreateInstance(type, nonPublic: true);
    }

    private static bool IsResourceExtension(string extension) =>
        ImageExtensions.Contains(extension) || AudioExtensions.Contains(extension) || SceneExtensions.Contains(extension) || OtherResourceExtensions.Contains(extension);

    /// <summary>The class named by the hint, else the kind of resource the extension holds.</summary>
    private static Type TypeFor(string path, string typeHint)
    {
        if (!string.IsNullOrEmpty(typeHint))
        {
            Type hinted = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(SafeTypes)
                .FirstOrDefault(t => t.Name == typeHint && typeof(Resource).IsAssignableFrom(t) && !t.IsAbstract);
            if (hinted != null)
                return hinted;
        }
        string extension = Path.GetExtension(path).ToLowerInvariant();
        if (ImageExtensions.Contains(extension))
            return typeof(Texture2D);
        if (AudioExtensions.Contains(extension))
            return typeof(AudioStream);
        if (SceneExtensions.Contains(extension))
            return typeof(PackedScene);
        if (extension == ".gdshader")
            return typeof(Shader);
        return typeof(Resource);
    }

    private static IEnumerable<Type> SafeTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(t => t != null);
        }
    }
}
