// Stand-in for the Godot engine's C# API: Callable, a method of an object or a C# delegate.
using System.Reflection;

namespace Godot;

public readonly partial struct Callable : IEquatable<Callable>
{
    private readonly Delegate? _delegate;

    public Callable(GodotObject target, StringName method)
    {
        Target = target;
        Method = method;
        _delegate = null;
    }

    private Callable(Delegate @delegate)
    {
        _delegate = @delegate;
        Target = @delegate.Target as GodotObject;
        Method = @delegate.Method.Name;
    }

    public GodotObject? Target { get; }

    public StringName? Method { get; }

    public static Callable From(Action action) => new(action);
    public static Callable From<TResult>(Func<TResult> func) => new(func);

    /// <summary>Wraps any delegate (the stand-in uses it for C# events).</summary>
    internal static Callable FromDelegate(Delegate @delegate) => new(@delegate);

    public Variant Call(params Variant[] args)
    {
        if (_delegate == null)
            return Target == null ? default : Target.Call(Method!, args);
        return Variant.CreateFrom(InvokeDelegate(_delegate, args));
    }

    internal static object? InvokeDelegate(Delegate @delegate, Variant[] args)
    {
        ParameterInfo[] parameters = @delegate.Method.GetParameters();
        var values = new object?[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            // In this stub, missing arguments take the parameter's default or a converted null,
            // and extra arguments are dropped. Godot's callables made from C# delegates throw when
            // the argument count does not match.
            values[i] = i < args.Length ? Variant.ConvertTo(args[i], parameters[i].ParameterType)
                : parameters[i].HasDefaultValue ? parameters[i].DefaultValue
                : Variant.ConvertTo(null, parameters[i].ParameterType);
        }
        try
        {
            return @delegate.DynamicInvoke(values);
        }
        catch (TargetInvocationException e) when (e.InnerException != null)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            throw;
        }
    }

    public void CallDeferred(params Variant[] args)
    {
        Callable self = this;
        SceneTree.EnqueueDeferred(() => self.Call(args));
    }

    public bool Equals(Callable other) =>
        _delegate != null ? Equals(_delegate, other._delegate) : other._delegate == null && Target == other.Target && Method == other.Method;

    public override bool Equals(object? obj) => obj is Callable other && Equals(other);

    public override int GetHashCode() => _delegate?.GetHashCode() ?? HashCode.Combine(Target, Method);

    public override string ToString() => $"{Target}::{Method}";
}
