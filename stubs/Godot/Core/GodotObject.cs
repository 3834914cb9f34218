// Stand-in for the Godot engine's C# API: GodotObject, the base of engine objects (ids, signals, dynamic calls, meta).
using System.Reflection;

namespace Godot;

public partial class GodotObject : IDisposable
{
    public const long NotificationPredelete = 1;

    private static readonly Dictionary<ulong, WeakReference<GodotObject>> _instances = new();
    private static ulong _lastId = 1000;

    private readonly ulong _instanceId;
    private Dictionary<StringName, List<SignalHandler>>? _signals;
    private bool _freed;

    public GodotObject()
    {
        lock (_instances)
        {
            _instanceId = ++_lastId;
            _instances[_instanceId] = new WeakReference<GodotObject>(this);
        }
    }

    public ulong GetInstanceId() => _instanceId;

    public static bool IsInstanceValid(GodotObject? instance) => instance != null && !instance._freed;

    /// <summary>Frees the object now: it is no longer valid.</summary>
    public void Free()
    {
        if (_freed)
            return;
        OnFree();
        _freed = true;
        lock (_instances)
            _instances.Remove(_instanceId);
    }

    /// <summary>The stand-in's hook for what an object does while it is freed (a node leaves its tree).</summary>
    private protected virtual void OnFree()
    {
        _Notification((int)NotificationPredelete);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Empty here, so a disposed object stays valid, while Godot's Dispose releases the native
    /// object and IsInstanceValid then gives false.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }

    public virtual void _Notification(int what)
    {
    }

    /// <summary>The name of the engine class this object is, or derives from.</summary>
    public string GetClass()
    {
        System.Type type = GetType();
        while (type.Assembly != typeof(GodotObject).Assembly)
            type = type.BaseType!;
        return type.Name == nameof(GodotObject) ? "Object" : type.Name;
    }

    public override string ToString() => $"<{GetClass()}#{_instanceId}>";

    // Signals: each signal is a list of handlers; the C# events of the stand-in's classes add and remove here.

    public void Disconnect(StringName signal, Callable callable)
    {
        // A signal or callable that is not connected is passed over silently, where Godot reports
        // an error.
        if (_signals != null && _signals.TryGetValue(signal, out var handlers))
        {
            int index = handlers.FindIndex(h => h.Callable.Equals(callable));
            if (index >= 0)
                handlers.RemoveAt(index);
        }
    }

    internal void ConnectHandler(StringName signal, SignalHandler handler)
    {
        _signals ??= new Dictionary<StringName, List<SignalHandler>>();
        if (!_signals.TryGetValue(signal, out var handlers))
            _signals[signal] = handlers = new List<SignalHandler>();
        // A duplicate is kept and runs once more on each emit, while Godot refuses a callable
        // already connected to the signal unless the connection is reference counted.
        handlers.Add(handler);
    }

    /// <summary>Attaches a C# event handler to the signal of that name.</summary>
    protected void AddSignalHandler(StringName signal, Delegate? handler)
    {
        if (handler != null)
            ConnectHandler(signal, new SignalHandler(Callable.FromDelegate(handler), false, false));
    }

    /// <summary>Detaches a C# event handler from the signal of that name.</summary>
    protected void RemoveSignalHandler(StringName signal, Delegate? handler)
    {
        if (handler != null)
            Disconnect(signal, Callable.FromDelegate(handler));
    }

    public Error EmitSignal(StringName signal, params Variant[] args)
    {
        if (_freed || _signals == null || !_signals.TryGetValue(signal, out var handlers) || handlers.Count == 0)
            return Error.Unavailable;
        foreach (SignalHandler handler in handlers.ToArray())
        {
            if (handler.OneShot)
                handlers.Remove(handler);
            ScriptCalls.Run(() => handler.Invoke(args));
        }
        return Error.Ok;
    }

    public SignalAwaiter ToSignal(GodotObject source, StringName signal) => new(source, signal, this);

    // Dynamic calls by name: exact C# name, else snake_case turned into PascalCase.

    private MethodInfo? FindMethod(string name, int argCount)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        foreach (string candidate in new[] { name, ToPascalCase(name) })
        {
            MethodInfo? best = null;
            foreach (MethodInfo method in GetType().GetMethods(flags))
            {
                if (method.Name != candidate || method.IsGenericMethodDefinition)
                    continue;
                ParameterInfo[] parameters = method.GetParameters();
                int required = parameters.Count(p => !p.HasDefaultValue && !p.IsDefined(typeof(ParamArrayAttribute)));
                if (argCount >= required && (argCount <= parameters.Length || parameters.LastOrDefault()?.IsDefined(typeof(ParamArrayAttribute)) == true))
                {
                    if (best == null || (parameters.Length == argCount && best.GetParameters().Length != argCount))
                        best = method;
                }
            }
            if (best != null)
                return best;
        }
        return null;
    }

    internal static string ToPascalCase(string name)
    {
        if (!name.Contains('_'))
            return name.Length > 0 ? char.ToUpperInvariant(name[0]) + name[1..] : name;
        var parts = name.Split('_');
        return string.Concat(parts.Select((p, i) => p.Length == 0 ? (i == 0 ? "_" : "") : char.ToUpperInvariant(p[0]) + p[1..]));
    }

    public Variant Call(StringName method, params Variant[] args)
    {
        MethodInfo? info = FindMethod(method, args.Length);
        if (info == null)
        {
            GD.PushError($"Method '{method}' not found in {this}.");
            return default;
        }
        return Variant.CreateFrom(InvokeMethod(info, args));
    }

    internal object? InvokeMethod(MethodInfo info, Variant[] args)
    {
        ParameterInfo[] parameters = info.GetParameters();
        var values = new object?[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].IsDefined(typeof(ParamArrayAttribute)))
            {
                System.Type element = parameters[i].ParameterType.GetElementType()!;
                var rest = System.Array.CreateInstance(element, Math.Max(0, args.Length - i));
                for (int j = i; j < args.Length; j++)
                    rest.SetValue(Variant.ConvertTo(args[j], element), j - i);
                values[i] = rest;
                break;
            }
            values[i] = i < args.Length ? Variant.ConvertTo(args[i], parameters[i].ParameterType)
                : parameters[i].HasDefaultValue ? parameters[i].DefaultValue
                : Variant.ConvertTo(null, parameters[i].ParameterType);
        }
        try
        {
            return info.Invoke(this, values);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    public void CallDeferred(StringName method, params Variant[] args)
    {
        SceneTree.EnqueueDeferred(() =>
        {
            if (IsInstanceValid(this))
                Call(method, args);
        });
    }

    public Collections.Array<Collections.Dictionary> GetMethodList()
    {
        var list = new Collections.Array<Collections.Dictionary>();
        foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
        {
            if (method.IsSpecialName || method.DeclaringType == typeof(object))
                continue;
            var args = new Collections.Array();
            foreach (ParameterInfo parameter in method.GetParameters())
                args.Add(new Collections.Dictionary { ["name"] = parameter.Name ?? "", ["type"] = (long)TypeOfParameter(parameter.ParameterType) });
            // Each entry holds only name, args (each with name and type) and an empty return,
            // where Godot's entries also carry flags, default_args, id and a filled return.
            list.Add(new Collections.Dictionary { ["name"] = method.Name, ["args"] = args, ["return"] = new Collections.Dictionary() });
        }
        return list;
    }

    private static Variant.Type TypeOfParameter(System.Type type)
    {
        if (type == typeof(bool)) return Variant.Type.Bool;
        if (type.IsEnum || type == typeof(int) || type == typeof(long) || type == typeof(uint) || type == typeof(ulong)
            || type == typeof(short) || type == typeof(ushort) || type == typeof(byte) || type == typeof(sbyte))
            return Variant.Type.Int;
        if (type == typeof(float) || type == typeof(double)) return Variant.Type.Float;
        if (type == typeof(string)) return Variant.Type.String;
        if (type == typeof(StringName)) return Variant.Type.StringName;
        if (type == typeof(NodePath)) return Variant.Type.NodePath;
        if (type == typeof(byte[])) return Variant.Type.PackedByteArray;
        if (typeof(GodotObject).IsAssignableFrom(type)) return Variant.Type.Object;
        return System.Enum.TryParse(type.Name, out Variant.Type t) ? t : Variant.Type.Nil;
    }

    // Properties by name.

    /// <summary>The property or field of that name, the most derived one when a class hides another.</summary>
    private MemberInfo? FindProperty(string name)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        foreach (string candidate in new[] { name, ToPascalCase(name) })
        {
            for (System.Type? type = GetType(); type != null; type = type.BaseType)
            {
                if (type.GetProperty(candidate, flags) is { } property && property.GetIndexParameters().Length == 0)
                    return property;
                if (type.GetField(candidate, flags) is { } field)
                    return field;
            }
        }
        return null;
    }

    public void Set(StringName property, Variant value)
    {
        switch (FindProperty(property))
        {
            case PropertyInfo p:
                p.SetValue(this, Variant.ConvertTo(value, p.PropertyType));
                break;
            case FieldInfo f:
                f.SetValue(this, Variant.ConvertTo(value, f.FieldType));
                break;
        }
    }

    public void SetDeferred(StringName property, Variant value) =>
        SceneTree.EnqueueDeferred(() =>
        {
            if (IsInstanceValid(this))
                Set(property, value);
        });

    public partial class MethodName
    {
    }

    public partial class PropertyName
    {
    }

    public partial class SignalName
    {
    }
}

/// <summary>One handler of a signal: a callable, or the stand-in's own callback.</summary>
internal sealed class SignalHandler
{
    private readonly Action<Variant[]>? _callback;

    public SignalHandler(Callable callable, bool oneShot, bool deferred)
    {
        Callable = callable;
        OneShot = oneShot;
        Deferred = deferred;
    }

    public SignalHandler(Action<Variant[]> callback, bool oneShot)
    {
        _callback = callback;
        OneShot = oneShot;
    }

    public Callable Callable { get; }

    public bool OneShot { get; }

    public bool Deferred { get; }

    public void Invoke(Variant[] args)
    {
        if (_callback != null)
            _callback(args);
        else if (Deferred)
        {
            Callable callable = Callable;
            SceneTree.EnqueueDeferred(() => callable.Call(args));
        }
        else
            Callable.Call(args);
    }
}
