// Replaces the studio framework: loads config JSON into the Config classes named by [SerializedTypeId] and serves them by uid and by type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelteVikGodot.Core;

namespace WelteVikCore.Configuration;

/// <summary>
/// The configs of the running game. Each config file is one JSON object:
/// <code>
/// {
///   "type": "Biome",        // the [SerializedTypeId] of a Config subclass
///   "uid": 1190344053,      // the uid; the generated XEnum values are these uids
///   "name": "Blossom",      // optional: defaults to the file name without folder and extension
///   "data": { "icon": "res://Art/Biomes/Blossom.png", "primary_color": { "r": 1, "g": 0.8, "b": 0.9 } }
/// }
/// </code>
/// "data" holds the config's [JsonProperty] members; members left out keep their defaults.
/// Enums may be written as numbers or names, resource references as "res://" paths.
/// </summary>
public partial class ConfigServer
{
    private static ConfigServer? _instance;
    private static Dictionary<string, Type>? _typesById;

    private readonly Dictionary<uint, Config> _byUid = new();
    private readonly List<Config> _inLoadOrder = new();

    public static ConfigServer Instance => _instance ??= new ConfigServer();

    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    };

    /// <summary>Forgets every loaded config.</summary>
    public static void Clear()
    {
        _instance = new ConfigServer();
    }

    /// <summary>
    /// Reads one config file's JSON (see the class comment) into a new instance of the class its
    /// "type" names, or an UnknownConfig when no class has that id. A static config is stored and
    /// served from then on, replacing any config with the same uid; any other is only returned.
    /// Returns null, after logging why, when the text is not a valid config.
    /// </summary>
    public Config? LoadFromJsonUntyped(string name, string json, bool isStatic)
    {
        Config config;
        try
        {
            var root = JObject.Parse(json);
            var typeId = root.Value<string>("type");
            var uid = root.Value<uint?>("uid");
            if (string.IsNullOrEmpty(typeId) || uid == null)
            {
                LocalClient.Error($"Config {name} needs a \"type\" and a \"uid\"");
                return null;
            }

            var data = root["data"] as JObject ?? new JObject();
            var type = FindConfigType(typeId);
            if (type == null)
            {
                config = new UnknownConfig { DataJson = data.ToString(Formatting.None) };
            }
            else
            {
                config = (Config)Activator.CreateInstance(type, true)!;
                using var reader = data.CreateReader();
                JsonSerializer.Create(JsonSettings).Populate(reader, config);
            }

            config.InstanceInfo = new ConfigInstanceInfo
            {
                InstanceId = uid.Value,
                Name = root.Value<string>("name") ?? Path.GetFileNameWithoutExtension(name),
                TypeId = typeId,
            };
            config.JsonUntyped = json;
        }
        catch (Exception e) when (e is JsonException or InvalidCastException or FormatException or OverflowException)
        {
            LocalClient.Error($"Could not load config {name}: {e.Message}");
            return null;
        }

        if (isStatic)
        {
            Register(config);
        }

        if (config is IHasPreloadStep preload)
        {
            preload.PreloadStep();
        }

        return config;
    }

    /// <summary>Stores config under its uid, replacing any earlier one with that uid.</summary>
    private void Register(Config config)
    {
        if (_byUid.Remove(config.Uid(), out var previous))
        {
            _inLoadOrder.Remove(previous);
        }

        _byUid[config.Uid()] = config;
        _inLoadOrder.Add(config);
    }

    /// <summary>The config with this uid if it is a T; otherwise null.</summary>
    public T? GetInstance<T>(uint uid) where T : class
    {
        return _byUid.GetValueOrDefault(uid) as T;
    }

    public Config? GetInstanceUntyped(uint uid) => _byUid.GetValueOrDefault(uid);

    /// <summary>The config with this uid, or a new default T whose uid is 0 when there is none.</summary>
    public T GetInstanceOrDefault<T>(uint uid) where T : Config
    {
        if (GetInstance<T>(uid) is { } found)
        {
            return found;
        }

        // CreateInstance, as config classes may have required members that only JSON fills in.
        var fallback = Activator.CreateInstance<T>();
        fallback.InstanceInfo = fallback.InstanceInfo with { InstanceId = 0 };
        return fallback;
    }

    public T GetInstanceOrDefault<T>(Enum uid) where T : Config => GetInstanceOrDefault<T>(Convert.ToUInt32(uid));

    /// <summary>Every stored config that is a T (a config class or an interface), in load order.</summary>
    public IEnumerable<T> GetAllInstancesOfType<T>() where T : class
    {
        return _inLoadOrder.OfType<T>().ToList();
    }

    /// <summary>
    /// The first T whose name matches search, ignoring case: an exact name or short name first,
    /// then a name that starts with it, then one that contains it. Null when none does.
    /// </summary>
    public T? SearchForInstanceFirstOrNull<T>(string search) where T : Config
    {
        var candidates = _inLoadOrder.OfType<T>().ToList();
        bool Matches(T config, Func<string, bool> test) =>
            test(config.InstanceInfo.Name ?? string.Empty) || test(config.InstanceInfo.ShortName());

        return candidates.FirstOrDefault(c => Matches(c, n => n.Equals(search, StringComparison.OrdinalIgnoreCase)))
               ?? candidates.FirstOrDefault(c => Matches(c, n => n.StartsWith(search, StringComparison.OrdinalIgnoreCase)))
               ?? candidates.FirstOrDefault(c => Matches(c, n => n.Contains(search, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>The concrete Config subclass with this [SerializedTypeId] in the loaded assemblies.</summary>
    public static Type? FindConfigType(string typeId)
    {
        if (_typesById == null || !_typesById.ContainsKey(typeId))
        {
            // Assemblies can load after the first look-up, so a miss looks again.
            _typesById = FindTypesWithId(typeof(Config));
        }

        return _typesById.GetValueOrDefault(typeId);
    }

    /// <summary>
    /// The concrete subclasses of baseType that carry [SerializedTypeId], by id, in the loaded
    /// assemblies and the assemblies they reference (loading those that are not loaded yet: the
    /// game's data assembly may not be loaded when the first config is read).
    /// </summary>
    public static Dictionary<string, Type> FindTypesWithId(Type baseType)
    {
        var found = new Dictionary<string, Type>();
        foreach (var assembly in LoadedAndReferencedAssemblies())
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray()!;
            }

            foreach (var type in types)
            {
                if (type.IsAbstract || !baseType.IsAssignableFrom(type))
                {
                    continue;
                }

                var attribute = type.GetCustomAttribute<SerializedTypeIdAttribute>(false);
                if (attribute != null)
                {
                    found.TryAdd(attribute.TypeId, type);
                }
            }
        }

        return found;
    }

    private static List<Assembly> LoadedAndReferencedAssemblies()
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
        var seen = new HashSet<string>(assemblies.Select(a => a.GetName().Name ?? string.Empty));
        for (int i = 0; i < assemblies.Count; i++)
        {
            foreach (var reference in assemblies[i].GetReferencedAssemblies())
            {
                var name = reference.Name ?? string.Empty;
                if (name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal) ||
                    name is "netstandard" or "mscorlib" || !seen.Add(name))
                {
                    continue;
                }

                try
                {
                    assemblies.Add(Assembly.Load(reference));
                }
                catch (Exception e) when (e is FileNotFoundException or FileLoadException or BadImageFormatException)
                {
                    // An optional reference that is not shipped holds no configs.
                }
            }
        }

        return assemblies;
    }
}
