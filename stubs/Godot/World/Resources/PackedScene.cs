// Stand-in for the Godot engine's C# API: PackedScene. Scene files aren't read: instancing makes the node class
// that the scene's file is named after (when there is one and it fits), else the class asked for.
using System.Reflection;

namespace Godot;

public partial class PackedScene : Resource
{
    public enum GenEditState : long
    {
        Disabled = 0,
        Instance = 1,
        Main = 2,
        MainInherited = 3,
    }

    private static readonly Dictionary<string, Type> _nodeClassesByName = new();

    /// <summary>The game's node class named like the scene file, else a plain Node.</summary>
    public Node Instantiate(GenEditState editState = GenEditState.Disabled) => (Node)Make(typeof(Node));

    /// <summary>A new <typeparamref name="T"/>: the scene-named class when it is one, else <typeparamref name="T"/> itself.</summary>
    public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => (T)Make(typeof(T));

    private object Make(Type asked)
    {
        Type named = SceneClass();
        Type type = named != null && asked.IsAssignableFrom(named) ? named : asked;
        if (type.IsAbstract || type.IsInterface)
            throw new InvalidOperationException($"Scene '{ResourcePath}' has no class to make a {asked.Name} from.");
        object instance = Activator.CreateInstance(type, nonPublic: true)!;
        if (instance is Node node)
        {
            node.SceneFilePath = ResourcePath;
            if (!string.IsNullOrEmpty(ResourcePath))
                node.Name = System.IO.Path.GetFileNameWithoutExtension(ResourcePath);
        }
        return instance;
    }

    /// <summary>The node class whose name is the scene file's (in PascalCase), from the loaded assemblies.</summary>
    private Type SceneClass()
    {
        if (string.IsNullOrEmpty(ResourcePath))
            return null;
        string name = GodotObject.ToPascalCase(System.IO.Path.GetFileNameWithoutExtension(ResourcePath));
        lock (_nodeClassesByName)
        {
            if (_nodeClassesByName.TryGetValue(name, out Type cached))
                return cached;
            Type found = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                Type match = types.FirstOrDefault(t => t.Name == name && typeof(Node).IsAssignableFrom(t) && !t.IsAbstract);
                if (match == null)
                    continue;
                found = match;
                if (assembly != typeof(Node).Assembly)
                    break;
            }
            _nodeClassesByName[name] = found;
            return found;
        }
    }
}
