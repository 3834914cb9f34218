// Stand-in for the Godot engine's C# API: ClassDB, the classes known by name (engine classes and the loaded assemblies' objects).
namespace Godot;

public static partial class ClassDB
{
    private static Dictionary<string, System.Type>? _classes;

    private static Dictionary<string, System.Type> Classes
    {
        get
        {
            if (_classes != null)
                return _classes;
            var classes = new Dictionary<string, System.Type> { ["Object"] = typeof(GodotObject) };
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                System.Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray()!;
                }
                foreach (System.Type type in types)
                {
                    if (typeof(GodotObject).IsAssignableFrom(type) && !type.IsGenericTypeDefinition && !type.IsNested)
                        classes.TryAdd(type.Name, type);
                }
            }
            return _classes = classes;
        }
    }

    /// <summary>Forgets the class list so that assemblies loaded later are seen.</summary>
    internal static void Refresh() => _classes = null;

    private static System.Type? Find(string @class)
    {
        if (Classes.TryGetValue(@class, out System.Type? type))
            return type;
        LoadReferencedAssemblies();
        Refresh();
        return Classes.TryGetValue(@class, out type) ? type : null;
    }

    /// <summary>Loads the assemblies that the loaded ones reference (a class may live in one not used yet).</summary>
    private static void LoadReferencedAssemblies()
    {
        var seen = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name ?? ""));
        var pending = new Queue<System.Reflection.Assembly>(AppDomain.CurrentDomain.GetAssemblies());
        while (pending.Count > 0)
        {
            foreach (var reference in pending.Dequeue().GetReferencedAssemblies())
            {
                if (!seen.Add(reference.Name ?? ""))
                    continue;
                try
                {
                    pending.Enqueue(System.Reflection.Assembly.Load(reference));
                }
                catch (Exception e) when (e is System.IO.FileNotFoundException or System.IO.FileLoadException or BadImageFormatException)
                {
                }
            }
        }
    }

    public static bool ClassExists(StringName @class) => Find(@class) != null;

    public static bool CanInstantiate(StringName @class) =>
        Find(@class) is { IsAbstract: false } type && type.GetConstructor(System.Type.EmptyTypes) != null;

    /// <summary>Makes a new object of the class of that name, or returns Nil.</summary>
    public static Variant Instantiate(StringName @class) =>
        CanInstantiate(@class) ? Variant.CreateFrom(Activator.CreateInstance(Find(@class)!)) : default;
}
