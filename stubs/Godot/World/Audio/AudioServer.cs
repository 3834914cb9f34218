// Stand-in for the Godot engine's C# API: AudioServer. The buses, their volumes, sends and effects are kept;
// no sound is mixed.
namespace Godot;

public static partial class AudioServer
{
    private sealed class Bus
    {
        public StringName Name;
        public float VolumeDb;
        public bool Mute;
        public StringName Send = "";
        public readonly List<AudioEffect> Effects = new();
    }

    /// <summary>Godot's default layout: one "Master" bus.</summary>
    private static readonly List<Bus> _buses = new() { new Bus { Name = "Master" } };

    public static event Action BusLayoutChanged;

    public static int BusCount
    {
        get => _buses.Count;
        set
        {
            while (_buses.Count > Math.Max(1, value))
                _buses.RemoveAt(_buses.Count - 1);
            while (_buses.Count < value)
                _buses.Add(new Bus { Name = UniqueName("New Bus"), Send = "Master" });
            BusLayoutChanged?.Invoke();
        }
    }

    /// <summary>Adds a bus (sending to Master) at the position, or at the end.</summary>
    public static void AddBus(int atPosition = -1)
    {
        var bus = new Bus { Name = UniqueName("New Bus"), Send = "Master" };
        if (atPosition < 0 || atPosition >= _buses.Count)
            _buses.Add(bus);
        else
            _buses.Insert(Math.Max(atPosition, 1), bus);
        BusLayoutChanged?.Invoke();
    }

    public static void RemoveBus(int index)
    {
        // Index 0 (the Master bus) or an index out of range returns quietly here, while Godot
        // prints an error for either.
        if (index <= 0 || index >= _buses.Count)
            return;
        _buses.RemoveAt(index);
        BusLayoutChanged?.Invoke();
    }

    public static int GetBusIndex(StringName busName) => _buses.FindIndex(b => b.Name == busName);

    /// <summary>
    /// This and the other index-based accessors throw when the index is out of range, because the
    /// list indexer throws; Godot prints an error and returns a default value instead.
    /// </summary>
    public static string GetBusName(int busIdx) => _buses[busIdx].Name;

    public static void SetBusName(int busIdx, string name)
    {
        Bus bus = _buses[busIdx];
        StringName old = bus.Name;
        bus.Name = name;
        foreach (Bus other in _buses)
        {
            if (other.Send == old)
                other.Send = name;
        }
    }

    public static float GetBusVolumeLinear(int busIdx) => Mathf.DbToLinear(_buses[busIdx].VolumeDb);

    public static void SetBusVolumeLinear(int busIdx, float volumeLinear) => _buses[busIdx].VolumeDb = Mathf.LinearToDb(volumeLinear);

    public static StringName GetBusSend(int busIdx) => _buses[busIdx].Send;

    public static void SetBusSend(int busIdx, StringName send) => _buses[busIdx].Send = send;

    public static bool IsBusMute(int busIdx) => _buses[busIdx].Mute;

    public static void SetBusMute(int busIdx, bool enable) => _buses[busIdx].Mute = enable;

    public static void AddBusEffect(int busIdx, AudioEffect effect, int atPosition = -1)
    {
        List<AudioEffect> effects = _buses[busIdx].Effects;
        if (atPosition < 0 || atPosition >= effects.Count)
            effects.Add(effect);
        else
            effects.Insert(atPosition, effect);
    }

    public static void RemoveBusEffect(int busIdx, int effectIdx) => _buses[busIdx].Effects.RemoveAt(effectIdx);

    public static AudioEffect GetBusEffect(int busIdx, int effectIdx) => _buses[busIdx].Effects[effectIdx];

    public static int GetBusEffectCount(int busIdx) => _buses[busIdx].Effects.Count;

    private static string UniqueName(string name)
    {
        string candidate = name;
        for (int i = 2; _buses.Exists(b => b.Name == candidate); i++)
            candidate = $"{name} {i}";
        return candidate;
    }
}
