// Stand-in for the Godot engine's C# API: PackedScene. Scene files aren't read: instancing makes the game's node
// class that the scene's file is named after (when there is one and it fits), else the class asked for.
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

    private static readonly Dictionary<(string, Type), Type> _sceneClasses = new();

    /// <summary>The game's node class named like the scene file, else a plain Node.</summary>
    public Node Instantiate(GenEditState editState = GenEditState.Disabled) => (Node)Make(typeof(Node));

    /// <summary>A new <typeparamref name="T"/>: the scene-named class when it is one, else <typeparamref name="T"/> itself.</summary>
    public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => (T)Make(typeof(T));

    private object Make(Type asked)
    {
        Type type = SceneClass(asked) ?? asked;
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

    /// <summary>
    /// The concrete <paramref name="asked"/> class (from the loaded assemblies, the game's before the engine's) whose
    /// name is the scene file's in PascalCase, else the only one whose name starts with it (PauseMenu → PauseMenuUi).
    /// </summary>
    private Type SceneClass(Type asked)
    {
        if (string.IsNullOrEmpty(ResourcePath))
            return null;
        string name = GodotObject.ToPascalCase(System.IO.Path.GetFileNameWithoutExtension(ResourcePath));
        lock (_sceneClasses)
        {
            if (_sceneClasses.TryGetValue((name, asked), out Type cached))
                return cached;
            List<Type> candidates = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .OrderBy(a => a == typeof(Node).Assembly)
                .SelectMany(SafeTypes)
                .Where(t => asked.IsAssignableFrom(t) && typeof(Node).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition)
                .ToList();
            Type found = candidates.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                List<Type> prefixed = candidates.Where(t => t.Name.StartsWith(name, StringComparison.Ordinal)).ToList();
                found = prefixed.Count == 1 ? prefixed[0] : null;
            }
            if (found == null && asked.IsAbstract)
            {
                // An abstract type can't be made itself: the only one whose name starts most like the scene's
                // (BinocularsUI → BinocularUi, WhistleUI → WhistleOverlay).
                IGrouping<int, Type> best = candidates.GroupBy(t => SharedStart(t.Name, name)).MaxBy(g => g.Key);
                found = best is { Key: > 0 } && best.Count() == 1 ? best.Single() : null;
            }
            _sceneClasses[(name, asked)] = found;
            return found;
        }
    }

    private static int SharedStart(string a, string b)
    {
        int i = 0;
        while (i < a.Length && i < b.Length && char.ToLowerInvariant(a[i]) == char.ToLowerInvariant(b[i]))
            i++;
        return i;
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
